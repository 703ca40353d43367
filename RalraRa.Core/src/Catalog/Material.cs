namespace RalraRa.Core.Catalog;

/// <summary>Profile family.</summary>
public enum Material
{
    /// <summary>PVC.</summary>
    Pvc,
    /// <summary>Aluminium.</summary>
    Aluminium,
}
