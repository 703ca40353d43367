/*
 * Splits a list of cut pieces across new stock bars and reusable offcuts so that the least new
 * material is used. All lengths are converted to integer thousandths of a millimetre. A Solver
 * places pieces by first fit once per stock length, refines each arrangement by a local search
 * that moves or swaps pieces, and keeps the best result under a field-by-field Score. When every
 * piece was placed, a bounded backtracking Packer tries to hold the same pieces in fewer new bars.
 * Build then turns the winning bins into numbered bars with cut positions, leftover, reusable
 * offcut and waste, and pieces that fit nowhere are returned separately.
 */
using System.Diagnostics;

namespace RalraRa.Core.Cutting;

public static class CuttingOptimizer
{
    /// <summary>
    /// Throws on a null key, settings or pieces, or when settings.Validate reports any problem.
    /// Missing offcuts mean none, and missing limits fall back to CuttingLimits.Default. A fresh
    /// Solver is built for each call, so its evaluation counter and stopwatch cover only this run.
    /// </summary>
    public static CutGroupResult Optimize(
        CutGroupKey key,
        CuttingSettings settings,
        IReadOnlyList<CutPiece> pieces,
        IReadOnlyList<StockOffcut>? offcuts = null,
        CuttingLimits? limits = null)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(pieces);

        if (settings.Validate().Count > 0) throw new ArgumentException("Invalid cutting settings.", nameof(settings));

        return new Solver(settings, pieces, offcuts ?? Array.Empty<StockOffcut>(), limits ?? CuttingLimits.Default).Run(key);
    }

    /// <summary>
    /// Rounds to the nearest thousandth of a millimetre with halves away from zero, so 12.3455 mm
    /// becomes 12346 units, and all solver arithmetic stays in exact integers.
    /// </summary>
    internal static long ToUnits(decimal mm) => (long)Math.Round(mm * Scale, MidpointRounding.AwayFromZero);
    internal static decimal ToMm(long units) => units / Scale;

    private const decimal Scale = 1000m;

    private const int MaxPackBars = 60;
    private const int MaxPackLengths = 60;
    private const int MaxPackAttempts = 3;

    /// <summary>
    /// Fields are compared in order: less new bar length wins first, then more piece length cut
    /// from offcuts, then less waste, then a larger Spread. Spread sums the square of each bin's
    /// leftover, so for the same total, leftovers of 2 and 0 score 4 while 1 and 1 score only 2,
    /// which favours one long remainder.
    /// </summary>
    private readonly record struct Score(long NewMaterial, long FromOffcuts, long Waste, long Spread)
    {
        public static Score operator +(Score a, Score b) =>
            new(a.NewMaterial + b.NewMaterial, a.FromOffcuts + b.FromOffcuts, a.Waste + b.Waste, a.Spread + b.Spread);

        public static Score operator -(Score a, Score b) =>
            new(a.NewMaterial - b.NewMaterial, a.FromOffcuts - b.FromOffcuts, a.Waste - b.Waste, a.Spread - b.Spread);

        /// <summary>
        /// Read on a difference between two scores, this is true when the first nonzero field moves
        /// the right way, so an all-zero difference never counts as an improvement.
        /// </summary>
        public bool Improves => NewMaterial == 0
            ? FromOffcuts == 0 ? Waste == 0 ? Spread > 0 : Waste < 0 : FromOffcuts > 0
            : NewMaterial < 0;

        public bool BetterThan(Score other) => (this - other).Improves;
    }

    /// <summary>
    /// Offcut is an index into the Solver's filtered, sorted offcut list, or -1 for a new bar. Used
    /// counts each piece's length plus one kerf, while PieceSum counts lengths only, and Add and
    /// Remove keep both in step with Items.
    /// </summary>
    private sealed class Bin
    {
        public int Offcut = -1;
        public readonly List<int> Items = new();
        public long FixedLength, Capacity, Used, PieceSum;
        public bool IsOffcut => Offcut >= 0;

        public Bin Clone()
        {
            Bin bin = new()
            {
                Offcut = Offcut,
                FixedLength = FixedLength,
                Capacity = Capacity,
                Used = Used,
                PieceSum = PieceSum
            };
            bin.Items.AddRange(Items);
            return bin;
        }
    }

    private sealed class Solver
    {
        private readonly CuttingSettings _settings;
        private readonly IReadOnlyList<CutPiece> _pieces;
        private readonly List<StockOffcut> _offcuts;
        private readonly CuttingLimits _limits;
        private readonly long[] _length;
        private readonly long _kerf, _trim, _minOffcut;
        private readonly long[] _stock; // new-bar lengths, ascending
        private readonly long _maxNewUsable;
        /// <summary>
        /// The evaluation count and the sticky timeout flag are shared by every Improve call in the
        /// run, so all stock-length trials draw on one budget.
        /// </summary>
        private long _evaluations;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private bool _timedOut;

        public Solver(
            CuttingSettings settings,
            IReadOnlyList<CutPiece> pieces,
            IReadOnlyList<StockOffcut> offcuts,
            CuttingLimits limits)
        {
            _settings = settings;
            _pieces = pieces;
            _limits = limits;
            _kerf = ToUnits(settings.SawKerfMm);
            _trim = ToUnits(settings.BarEndTrimMm);
            _minOffcut = ToUnits(settings.MinReusableOffcutMm);
            // Duplicate stock lengths collapse here, so _stock[^1] is the longest length, and the
            // widest usable span of a new bar comes from it after trimming both ends.
            _stock = settings.StockLengthsMm.Select(ToUnits).Distinct().Order().ToArray();
            _maxNewUsable = _stock[^1] - 2 * _trim;
            _length = pieces.Select(p => ToUnits(p.LengthMm)).ToArray();
            // Offcuts with no usable length after both end trims are dropped, and the rest are
            // sorted shortest first, with ties kept in input order. Bin.Offcut indexes this list,
            // not the caller's.
            _offcuts = offcuts
                .Select((o, i) => (Offcut: o, OriginalOrder: i))
                .Where(x => ToUnits(x.Offcut.LengthMm) - 2 * _trim > 0)
                .OrderBy(x => ToUnits(x.Offcut.LengthMm))
                .ThenBy(x => x.OriginalOrder)
                .Select(x => x.Offcut)
                .ToList();
        }

        public CutGroupResult Run(CutGroupKey key)
        {
            // Pieces go longest first, with ties broken by input index; first fit places them in
            // this order.
            var ordered = Enumerable.Range(0, _pieces.Count)
                .OrderByDescending(i => _length[i])
                .ThenBy(i => i)
                .ToList();

            long maxOffcutUsable = _offcuts.Count == 0 ? 0 : _offcuts.Max(o => ToUnits(o.LengthMm) - 2 * _trim);

            // Pieces longer than the longest usable length can never be cut.
            var tooLongPieces = ordered.Where(i => Need(i) > Math.Max(_maxNewUsable, maxOffcutUsable)).ToList();
            var cuttable = ordered.Except(tooLongPieces).ToList();

            // Try each stock length as the size of newly opened bars, longest
            // first, and keep the arrangement with the best score.
            List<Bin>? best = null;
            var bestTooLong = new List<int>();
            Score bestScore = default;
            foreach (long length in _stock.Reverse())
            {
                var tooLong = new List<int>();
                // A piece longer than any new bar but short enough for some offcut counts as
                // cuttable, yet it still ends up in tooLong when that offcut is already full.
                var bins = FirstFit(cuttable, length - 2 * _trim, tooLong);
                Improve(bins);
                Score score = Total(bins);
                // A later stock length replaces the best only when strictly better, so on a tie
                // the longer trial size, which is tried earlier, is kept.
                if (best is not null && !score.BetterThan(bestScore)) continue;
                best = bins;
                bestTooLong = tooLong;
                bestScore = score;
            }

            // When every piece is cut, try to fit them into fewer new bars.
            if (best is not null && bestTooLong.Count == 0)
            {
                var packed = PackIntoFewerBars(cuttable, best);
                if (packed is not null)
                {
                    Improve(packed);
                    if (Total(packed).BetterThan(bestScore)) best = packed;
                }
            }

            // Unplaced pieces are reported in input order: those too long for any bar, plus those
            // first fit could not place in the winning trial.
            return Build(key, best ?? new List<Bin>(), ordered.Except(cuttable)
                .Concat(bestTooLong)
                .Order()
                .Select(i => _pieces[i])
                .ToList());
        }

        private List<Bin>? PackIntoFewerBars(List<int> order, List<Bin> current)
        {
            int currentNewBars = current.Count(b => !b.IsOffcut && b.Items.Count > 0);
            long lengthSum = order.Sum(Need);
            // FirstFit with no pieces returns only the empty offcut bins, so this sums their
            // usable capacity.
            long fixedCapacity = FirstFit(new List<int>(), 0, new List<int>()).Sum(b => b.Capacity);
            // Rounds up the number of new bars needed if the offcuts were filled exactly. For
            // example, a need sum of 25000, offcut capacity of 4000 and usable bar of 6000 give
            // (21000 + 5999) / 6000 = 4. The result is never below zero.
            long minBars = Math.Max(0, (lengthSum - fixedCapacity + _maxNewUsable - 1) / _maxNewUsable);

            // Trials start at that lower bound and stop below the current count of new bars, with
            // at most MaxPackAttempts of them, so any success saves at least one bar. The first
            // trial the Packer fills is returned.
            for (long trial = minBars; trial < Math.Min(currentNewBars, minBars + MaxPackAttempts); trial++)
            {
                List<Bin> bins = FirstFit(new List<int>(), 0, new List<int>());
                for (long i = 0; i < trial; i++) bins.Add(new Bin { Capacity = _maxNewUsable });
                if (bins.Count > MaxPackBars) continue;
                var packer = new Packer(this, order, bins);
                // Slack is the total room that may stay empty across all bars. A negative value
                // means the trial cannot hold the pieces.
                if (!packer.Run(fixedCapacity + trial * _maxNewUsable - lengthSum)) continue;
                return bins;
            }

            return null;
        }

        /// <summary>
        /// Every piece consumes one kerf beyond its length, including the last piece in a bar.
        /// </summary>
        private long Need(int piece) => _length[piece] + _kerf;
        private long OffcutUsable(Bin bin) => bin.FixedLength - 2 * _trim;

        private long MaxCapacity(Bin bin) => bin.IsOffcut ? OffcutUsable(bin) : _maxNewUsable;

        /// <summary>
        /// Returns the shortest stock length whose usable span holds used, or the longest length
        /// when none does.
        /// </summary>
        private long NewBarLength(long used) =>
            _stock.FirstOrDefault(length => length - 2 * _trim >= used, _stock[^1]);

        /// <summary>
        /// Offcut bins come first, shortest first, so a piece lands in the shortest offcut with
        /// room before any new bar, and new bars are then tried in opening order. A piece with no
        /// room anywhere that is also longer than a new bar goes to unplaced.
        /// </summary>
        private List<Bin> FirstFit(List<int> order, long openUsable, List<int> unplaced)
        {
            var bins = _offcuts
                .Select((offcut, index) =>
                {
                    long length = ToUnits(offcut.LengthMm);
                    return new Bin { Offcut = index, FixedLength = length, Capacity = length - 2 * _trim };
                })
                .ToList();

            foreach (int piece in order)
            {
                long need = Need(piece);
                Bin? bin = bins.FirstOrDefault(b => b.Used + need <= b.Capacity);
                if (bin is null)
                {
                    if (need > _maxNewUsable) { unplaced.Add(piece); continue; }
                    // A new bar is opened at the trial stock size when the piece fits it,
                    // otherwise at the longest size. The loop below later widens every new bar to the
                    // longest usable length, so the improvement steps can move pieces freely and
                    // Build shrinks each bar to a stock length at the end.
                    bin = new Bin { Capacity = need <= openUsable ? openUsable : _maxNewUsable };
                    bins.Add(bin);
                }

                Add(bin, piece);
            }

            foreach (var bin in bins.Where(b => !b.IsOffcut)) bin.Capacity = _maxNewUsable;
            return bins;
        }

        private void Add(Bin bin, int piece)
        {
            bin.Items.Add(piece);
            bin.Used += Need(piece);
            bin.PieceSum += _length[piece];
        }

        private void Remove(Bin bin, int piece)
        {
            // Piece indices are unique across bins, so removing the first match removes exactly
            // this piece.
            bin.Items.Remove(piece);
            bin.Used -= Need(piece);
            bin.PieceSum -= _length[piece];
        }

        // The bin's contribution to the score if its load were (used, pieceSum),
        // with the same rule Build applies: a bucket shorter than the minimum
        // becomes trim-off waste instead of offcut stock.
        private Score Contribution(Bin bin, long used, long pieceSum)
        {
            // An empty bin adds nothing, so an untouched offcut or an emptied new bar drops out of
            // the score.
            if (used == 0) return default;
            // A new bar is priced at the shortest stock length that holds its load, so moving
            // pieces out of it can drop it to a cheaper size.
            long length = bin.IsOffcut ? bin.FixedLength : NewBarLength(used);
            // Take one 6000 mm stock, a 10 mm trim and a 3 mm kerf: pieces of 2000 and 1500 give
            // used 3506 and bucket 6000 - 20 - 3506 = 2474. The spare is 2484, since one trim
            // joins the leftover. If that meets the minimum, waste is 6000 - 3500 - 2484 = 16,
            // which is two kerfs plus the far trim.
            long bucket = length - 2 * _trim - used;
            long spare = bucket + _trim;
            long reusable = spare >= _minOffcut ? spare : 0;
            return new Score(
                bin.IsOffcut ? 0 : length,
                bin.IsOffcut ? pieceSum : 0,
                length - pieceSum - reusable,
                bucket * bucket);
        }

        private Score Contribution(Bin bin) => Contribution(bin, bin.Used, bin.PieceSum);

        private Score Total(List<Bin> bins) => bins.Aggregate(new Score(), (sum, b) => sum + Contribution(b));

        private bool BudgetLeft()
        {
            if (_timedOut || _evaluations >= _limits.MaxEvaluations) return false;
            // The stopwatch read is far more expensive than one evaluation.
            if ((_evaluations & 1023) == 0 && _clock.Elapsed.TotalSeconds >= _limits.SafetyTimeoutSeconds) _timedOut = true;
            return !_timedOut;
        }

        // First-improvement local search over move = relocate one piece into
        // another bin (including spare space left in an offcut or a new bar),
        // swap = exchange two pieces between bins. Every candidate is scored
        // incrementally from the two affected bins only, so a move's cost is
        // independent of how many other bins and pieces exist.
        private void Improve(List<Bin> bins)
        {
            // Each pass runs relocation and then swapping. The loop ends early when a pass changes
            // nothing or the budget is spent.
            for (int pass = 0; pass < _limits.MaxPasses && BudgetLeft(); pass++)
            {
                bool moved = Relocate(bins);
                bool swapped = Swap(bins);
                if (!moved && !swapped) break;
            }
        }

        private bool Relocate(List<Bin> bins)
        {
            bool moved = false;
            for (int i = 0; i < bins.Count; i++)
            {
                Bin from = bins[i];
                for (int k = 0; k < from.Items.Count && BudgetLeft(); k++)
                {
                    int piece = from.Items[k];
                    long need = Need(piece), length = _length[piece];
                    // The source bin's before and after scores depend only on this piece, so they
                    // are computed once and reused for every target.
                    Score currentFrom = Contribution(from);
                    Score afterFrom = Contribution(from, from.Used - need, from.PieceSum - length);
                    for (int j = 0; j < bins.Count; j++)
                    {
                        Bin to = bins[j];
                        // Empty new bars are never targets, so relocation cannot open a bar,
                        // though an empty offcut can still receive a piece.
                        if (j == i || (to.Items.Count == 0 && !to.IsOffcut)) continue;
                        // Offcuts are bounded by their own usable length, and new bars by the
                        // longest stock's usable span.
                        if (to.Used + need > MaxCapacity(to)) continue;
                        _evaluations++;
                        Score delta = afterFrom + Contribution(to, to.Used + need, to.PieceSum + length)
                            - currentFrom - Contribution(to);
                        if (!delta.Improves) continue;
                        Remove(from, piece);
                        Add(to, piece);
                        moved = true;
                        // Removing the piece shifts the next item into slot k, so k steps back to
                        // examine it, and break ends the search for a target, taking the first
                        // improving one.
                        k--;
                        break;
                    }
                }
            }

            return moved;
        }

        private bool Swap(List<Bin> bins)
        {
            bool exchanged = false;
            for (int i = 0; i < bins.Count; i++)
            for (int j = i + 1; j < bins.Count; j++)
            {
                Bin inBin = bins[i], otherBin = bins[j];
                for (int a = 0; a < inBin.Items.Count && BudgetLeft(); a++)
                for (int b = 0; b < otherBin.Items.Count; b++)
                {
                    int onePiece = inBin.Items[a], otherPiece = otherBin.Items[b];
                    // Each bin keeps the same number of pieces and kerfs, so Used and PieceSum
                    // both shift by the plain length difference. Equal lengths would change
                    // nothing and are skipped.
                    long delta = _length[otherPiece] - _length[onePiece];
                    if (delta == 0) continue;
                    if (inBin.Used + delta > MaxCapacity(inBin) || otherBin.Used - delta > MaxCapacity(otherBin)) continue;
                    _evaluations++;
                    if (!(Contribution(inBin, inBin.Used + delta, inBin.PieceSum + delta)
                          + Contribution(otherBin, otherBin.Used - delta, otherBin.PieceSum - delta)
                          - Contribution(inBin) - Contribution(otherBin)).Improves) continue;
                    // The exchange happens in place at slots a and b, and the scan continues with
                    // the swapped-in pieces at those slots. The budget is checked only per piece
                    // of the first bin.
                    inBin.Items[a] = otherPiece;
                    inBin.Used += delta;
                    inBin.PieceSum += delta;
                    otherBin.Items[b] = onePiece;
                    otherBin.Used -= delta;
                    otherBin.PieceSum -= delta;
                    exchanged = true;
                }
            }

            return exchanged;
        }

        // Fill a fixed number of bars with every piece, bar by bar, choosing
        // how many pieces of each length go into each bar. States that failed
        // once are remembered and skipped.
        private sealed class Packer
        {
            private readonly Solver _solver;
            private readonly List<Bin> _bins;
            /// <summary>
            /// There is one queue of piece indices per distinct need, longest first. _needs, _left
            /// and each row of _taken use the same group index, and _taken counts how many pieces
            /// of each group every bar receives.
            /// </summary>
            private readonly List<Queue<int>> _pieces = new();
            private readonly long[] _needs;
            private readonly int[] _left;
            private readonly int[][] _taken;
            /// <summary>
            /// A state is keyed by bar and remaining counts only. The slack at a bar equals the
            /// starting slack minus the room left empty in earlier bars, and that room is fixed by
            /// the counts, so the key also fixes the slack.
            /// </summary>
            private readonly HashSet<string> _failed = new();
            private long _nodes;

            public Packer(Solver solver, List<int> order, List<Bin> bins)
            {
                _solver = solver;
                _bins = bins;
                // Pieces with the same need are grouped and counted together.
                foreach (var group in order.GroupBy(solver.Need).OrderByDescending(g => g.Key))
                    _pieces.Add(new Queue<int>(group));
                _needs = _pieces.Select(q => solver.Need(q.Peek())).ToArray();
                _left = _pieces.Select(q => q.Count).ToArray();
                _taken = bins.Select(_ => new int[_needs.Length]).ToArray();
            }

            public bool Run(long slack)
            {
                // Fails at once when the pieces exceed the total room or when there are more than
                // MaxPackLengths distinct needs.
                if (slack < 0 || _needs.Length > MaxPackLengths || !Fill(0, slack)) return false;
                // Only the winning arrangement is extracted, piece by piece.
                for (int bar = 0; bar < _bins.Count; bar++)
                    for (int length = 0; length < _needs.Length; length++)
                        for (int cut = 0; cut < _taken[bar][length]; cut++)
                            _solver.Add(_bins[bar], _pieces[length].Dequeue());
                return true;
            }

            private bool Fill(int bar, long slack)
            {
                // Once every count is zero, the remaining bars may stay empty.
                if (_left.All(n => n == 0)) return true;
                if (bar == _bins.Count) return false;
                string state = $"{bar}:{string.Join(',', _left)}";
                if (_failed.Contains(state)) return false;

                // New bars are interchangeable, so each one must take at least
                // one piece of the longest remaining length.
                int longest = _bins[bar].IsOffcut ? -1 : Array.FindIndex(_left, n => n > 0);
                if (Choose(bar, 0, _bins[bar].Capacity, slack, longest)) return true;
                _failed.Add(state);
                return false;
            }

            private bool Choose(int bar, int index, long room, long slack, int longest)
            {
                // Every call counts toward MaxPackNodes, and reaching that limit makes the search
                // report failure.
                if (++_nodes > _solver._limits.MaxPackNodes) return false;
                // After the last group, the empty room left in this bar is charged against slack
                // before the next bar is filled.
                if (index == _needs.Length) return room <= slack && Fill(bar + 1, slack - room);

                long remaining = 0;
                for (int i = index; i < _needs.Length; i++) remaining += _left[i] * _needs[i];
                // Even taking every remaining piece would leave more empty room than slack allows,
                // so this branch cannot succeed.
                if (room - remaining > slack) return false;

                // Counts are tried from the most that fit down to zero, or down to one for the
                // required longest group. If none of that group fits, max is 0 and the bar fails.
                int max = (int)Math.Min(_left[index], room / _needs[index]);
                int min = index == longest ? 1 : 0;
                for (int count = max; count >= min; count--)
                {
                    _left[index] -= count;
                    _taken[bar][index] = count;
                    if (Choose(bar, index + 1, room - count * _needs[index], slack, longest)) return true;
                    // Both arrays are restored before the next count, so a failed branch leaves no
                    // trace.
                    _left[index] += count;
                    _taken[bar][index] = 0;
                }

                return false;
            }
        }

        private CutGroupResult Build(CutGroupKey key, List<Bin> bins, IReadOnlyList<CutPiece> tooLong)
        {
            var useful = bins.Where(b => b.Items.Count > 0).ToList();
            // Offcut bars come first in sorted-offcut order. New bars follow from the longest
            // stock length down, fuller first, with ties broken by the smallest piece index, so
            // the output order is fixed.
            var ordered = useful.Where(b => b.IsOffcut).OrderBy(b => b.Offcut)
                .Concat(useful.Where(b => !b.IsOffcut).OrderByDescending(b => NewBarLength(b.Used)).ThenByDescending(b => b.Used).ThenBy(b => b.Items.Min()))
                .ToList();

            var result = new List<CutBar>();
            // Piece numbers run on across all bars starting at 1, while bar numbers start at 1
            // from result.Count.
            int number = 1;
            foreach (var bin in ordered)
            {
                // New bars take the shortest stock length that holds their cuts.
                long barLength = bin.IsOffcut ? bin.FixedLength : NewBarLength(bin.Used);
                // Cuts start after one end trim, and each cut starts a piece length plus one kerf
                // after the last. With a 10 mm trim and 3 mm kerf, pieces of 2000 then 1500 start
                // at 10 and 2013.
                long cursor = _trim;
                var placed = new List<PlacedPiece>();
                foreach (int piece in bin.Items.OrderByDescending(i => _length[i]).ThenBy(i => i))
                {
                    placed.Add(new PlacedPiece(number++, _pieces[piece], ToMm(cursor)));
                    cursor += Need(piece);
                }

                long leftover = barLength - 2 * _trim - bin.Used;
                long spare = leftover + _trim;
                // This applies the same rule as Contribution: spare below the minimum offcut
                // counts as waste, so the reported bars match what was scored.
                long? reusable = spare < _minOffcut ? null : spare;
                result.Add(new CutBar(result.Count + 1, ToMm(barLength), bin.IsOffcut ? _offcuts[bin.Offcut] : null,
                    placed, ToMm(leftover), reusable == null ? null : ToMm(reusable.Value), ToMm(barLength - bin.PieceSum - (reusable ?? 0))));
            }

            return new CutGroupResult(key, _settings, result, tooLong);
        }
    }
}
