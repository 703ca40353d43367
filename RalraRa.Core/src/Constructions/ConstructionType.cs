/*
 * Broad construction categories; members take implicit values from zero in order.
 */
namespace RalraRa.Core.Constructions;

public enum ConstructionType
{
    Window,
    Door,
    Vitrage,
    Sliding,
    CurtainWall,
}
