/*
 * Lists the deduction, overlap, axis and end-machining rule kinds; members take implicit values
 * from zero, so reordering renumbers them.
 */
namespace RalraRa.Core.Catalog;

/// <summary>Which deduction rule a row carries.</summary>
public enum ProfileRuleKind
{
    MullionDeduction,
    TransomDeduction,
    SashOverlap,
    GlassDeduction,
    BeadDeduction,
    ThresholdDeduction,
    StulpOverlap,
    StulpPassiveOverlap,
    StulpDeduction,
    EndMachining,
    AxisDeduction,
    AxisGlassDeduction,
    AxisGlassInnerDeduction,
}
