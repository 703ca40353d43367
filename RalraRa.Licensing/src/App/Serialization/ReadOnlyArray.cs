using System.Collections.ObjectModel;

namespace App.Serialization;

/// <summary>
/// A read-only view over an array (Modules.AllModules); callers get no way to change the items.
/// </summary>
public sealed class ReadOnlyArray<T>(T[] items) : ReadOnlyCollection<T>(items);
