namespace RalraRa.Core.Constructions;

/// <summary>
/// Копит изменения конструкции с возможностью отмены.
///
/// Перед <see cref="Execute"/> действие получает клон текущей конструкции, меняет
/// его, а в стек отката попадает прежнее состояние – нетронутый оригинал. Поэтому
/// «Отменить» на первом же действии возвращает точь-в-точь конструкцию, с которой
/// открыли окно, а не копию, в которую что-то могли бы записать по ссылке.
/// <para/>
/// Конструкция состоит из строго древовидных объектов – делить узел, створку
/// или саму конструкцию между состояниями нельзя, они бы мутировали задним числом.
/// </summary>
public sealed class ConstructionHistory
{
    public const int DefaultCapacity = 100;

    private readonly int _capacity;
    private readonly LinkedList<Construction> _undo = [];
    /// <summary>
    /// Undo is a linked list so the oldest entry can be dropped from the front once capacity is
    /// exceeded; redo has no cap because it is only filled by undo.
    /// </summary>
    private readonly Stack<Construction> _redo = [];

    public ConstructionHistory(Construction initial, int capacity = DefaultCapacity)
    {
        ArgumentNullException.ThrowIfNull(initial);
        // Capacity must be at least 1, otherwise every edit would be forgotten at once.
        ArgumentOutOfRangeException.ThrowIfLessThan(capacity, 1);
        Current = initial;
        _capacity = capacity;
    }

    public Construction Current { get; private set; }
    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;
    public int UndoCount => _undo.Count;

    public event EventHandler? Changed;

    public void Execute(Action<Construction> edit)
    {
        ArgumentNullException.ThrowIfNull(edit);
        // The edit runs on a clone first, so if it throws, history and Current stay untouched.
        var clone = Current.DeepClone();
        edit(clone);
        // Меняется только клон: в отмену уходит исходный объект, который дальше
        // не меняется ни одним путём ввода.
        _undo.AddLast(Current);
        // With capacity 100, the 101st edit drops the oldest undo step, so the first state can no
        // longer be restored.
        if (_undo.Count > _capacity)
            _undo.RemoveFirst();
        // A new edit starts a new branch, so the redo steps are discarded.
        _redo.Clear();
        Current = clone;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Replace(Construction next)
    {
        ArgumentNullException.ThrowIfNull(next);
        // Copies every field of next into a clone of Current, so the replacement is recorded as
        // one undoable step and next itself is never shared with the history.
        Execute(c =>
        {
            c.Type = next.Type;
            c.SystemCode = next.SystemCode;
            c.ColorCode = next.ColorCode;
            c.WidthMm = next.WidthMm;
            c.HeightMm = next.HeightMm;
            c.HasThreshold = next.HasThreshold;
            c.FrameProfileCode = next.FrameProfileCode;
            c.SashProfileCode = next.SashProfileCode;
            c.MullionProfileCode = next.MullionProfileCode;
            c.TransomProfileCode = next.TransomProfileCode;
            c.ThresholdProfileCode = next.ThresholdProfileCode;
            c.BeadProfileCode = next.BeadProfileCode;
            c.NoBead = next.NoBead;
            c.StulpProfileCode = next.StulpProfileCode;
            // A fresh dictionary keeps the history from sharing next's mutable collection.
            c.HardwareCodes = next.HardwareCodes is null
                ? null
                : new SortedDictionary<Catalog.HardwareKind, string>(next.HardwareCodes);
            // Reinforcement codes are taken from a deep clone so no nested collection is shared
            // with next.
            c.ReinforcementCodes = next.DeepClone().ReinforcementCodes;
            c.CapProfileCode = next.CapProfileCode;
            c.PressurePlateProfileCode = next.PressurePlateProfileCode;
            c.VentFrameProfileCode = next.VentFrameProfileCode;
            c.Shape = next.Shape?.DeepClone();
            c.Root = next.Root.DeepClone();
        });
    }

    public bool Undo()
    {
        var node = _undo.Last;
        if (node is null)
            return false;
        _undo.RemoveLast();
        _redo.Push(Current);
        Current = node.Value;
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public bool Redo()
    {
        if (!_redo.TryPop(out var next))
            return false;
        // Redo pushes onto undo without trimming, so undo can grow past capacity until the next
        // Execute trims one entry.
        _undo.AddLast(Current);
        Current = next;
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public void Reset(Construction construction)
    {
        ArgumentNullException.ThrowIfNull(construction);
        // Reset drops all history, so the new construction becomes the baseline and cannot be
        // undone.
        _undo.Clear();
        _redo.Clear();
        Current = construction;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
