using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Cynotor.Ng
{
    /// <summary>
    /// Class IntervalTree.
    /// </summary>
    /// <typeparam name="T">Anytype</typeparam>
    public class IntervalTree<T> : IEnumerable<Range<T>>
    {
        /// <summary>
        /// The left tree
        /// </summary>
        private readonly IntervalTree<T> LeftTree;
        /// <summary>
        /// The right tree
        /// </summary>
        private readonly IntervalTree<T> RightTree;
        /// <summary>
        /// The center start sorted
        /// </summary>
        private readonly List<Range<T>> CenterStartSorted = new List<Range<T>>();
        /// <summary>
        /// The center end sorted
        /// </summary>
        private readonly List<Range<T>> CenterEndSorted = new List<Range<T>>();
        /// <summary>
        /// The center
        /// </summary>
        private readonly BigInteger Center;
        /// <summary>
        /// The last branch
        /// </summary>
        private readonly bool LastBranch;

        /// <summary>
        /// Location of a point/range relative to the center
        /// </summary>
        private enum Location { Left, Right, Center }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count { get; }

        /// <summary>
        /// Gets the depth.
        /// </summary>
        /// <value>The depth.</value>
        public int Depth { get; }

        /// <summary>
        /// Gets the branches.
        /// </summary>
        /// <value>The branches.</value>
        public int Branches { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTree{T}"/> class.
        /// </summary>
        /// <param name="Intervals">The intervals.</param>
        public IntervalTree(IEnumerable<Range<T>> Intervals)
        {
            // A node whose ranges all have Size 1 becomes a leaf holding all of them, without a
            // center or children.
            bool  LastBranch = true;
            foreach (Range<T> range in Intervals)
            {
                if (range.Size != 1)
                {
                    LastBranch = false;
                    break;
                }
            }
            this.LastBranch = LastBranch; 
            
            if (!LastBranch)
            {
                // Ranges that contain Center stay in this node; ranges wholly left or right of it
                // go to the subtrees.
                Center = FindCenter(Intervals);

                List<Range<T>> LeftRanges = new List<Range<T>>();
                List<Range<T>> RightRanges = new List<Range<T>>();
                foreach (var interval in Intervals)
                {
                    switch (GetLocation(interval))
                    {
                        case Location.Left: LeftRanges.Add(interval); break;
                        case Location.Right: RightRanges.Add(interval); break;
                        case Location.Center: AddToLists(interval); break;
                    }
                }
                if (LeftRanges.Count > 0) LeftTree = new IntervalTree<T>(LeftRanges);
                if (RightRanges.Count > 0) RightTree = new IntervalTree<T>(RightRanges);
            }
            else
            {
                foreach (var interval in Intervals)
                {
                    AddToLists(interval);
                }
            }
            // Intersect relies on both orders: it scans starts ascending and ends descending, and
            // stops at the first miss.
            Sort();

            int Count = 0;
            int Depth = 0;
            int Branches = 0;
            // Count, Depth and Branches are computed once here; the tree cannot be changed after
            // construction.
            GetMetrics(ref Count, ref Depth, ref Branches);
            this.Count = Count;
            this.Depth = Depth;
            this.Branches = Branches;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format("IntervalTree: Left ({0}) Right ({1}) Center ({2}) Branches ({3})",
                LeftTree == null ? 0 : LeftTree.Count,
                RightTree == null ? 0 : RightTree.Count,
                CenterStartSorted.Count,
                Branches);
        }

        /// <summary>
        /// Gets the metrics.
        /// </summary>
        /// <param name="Count">The count.</param>
        /// <param name="Depth">The depth.</param>
        /// <param name="Branches">The branches.</param>
        private void GetMetrics(ref int Count, ref int Depth, ref int Branches)
        {
            // Depth counts this node plus the deeper of its two subtrees. A lone leaf has Depth 1.
            Depth++;
            Count += CenterStartSorted.Count;

            int LeftDepth = 0;
            int RightDepth = 0;
            if (LeftTree != null)
            {
                Branches++;
                LeftTree.GetMetrics(ref Count, ref LeftDepth, ref Branches);
            }
            if (RightTree != null)
            {
                Branches++;
                RightTree.GetMetrics(ref Count, ref RightDepth, ref Branches);
            }
            // Example: a left subtree of depth 2 and no right subtree gives a Depth of 3.
            Depth += Math.Max(LeftDepth, RightDepth);
        }

        /// <summary>
        /// Finds the center.
        /// </summary>
        /// <param name="Intervals">The intervals.</param>
        /// <returns>BigInteger.</returns>
        private BigInteger FindCenter(IEnumerable<Range<T>> Intervals)
        {
            // Intervals is enumerated more than once here, so a lazy sequence is evaluated again
            // on each pass.
            List<BigInteger> endpoints = new List<BigInteger>(Intervals.Count() * 2);
            foreach (var i in Intervals)
            {
                endpoints.Add(i.Start);
                endpoints.Add(i.End);
            }
            endpoints.Sort();
            // With n ranges there are 2n endpoints, and index n is the upper median. Example:
            // ranges [1,2] and [5,9] give 1,2,5,9, so the center is 5.
            int mid = Intervals.Count();
            BigInteger Center = endpoints[mid];
            return Center;
        }

        /// <summary>
        /// Sorts this instance.
        /// </summary>
        private void Sort()
        {
            CenterStartSorted.Sort((r1, r2) =>
            {
                // The difference is a BigInteger, so it cannot overflow the way an int subtraction
                // can.
                var d = r1.Start - r2.Start;
                if (d == 0) return 0;
                else if (d > 0) return 1;
                else return -1;
            });
            CenterEndSorted.Sort((r1, r2) =>
            {
                var d = r1.End - r2.End;
                if (d == 0) return 0;
                else if (d > 0) return 1;
                else return -1;
            });
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <param name="Point">The point.</param>
        /// <returns>Location.</returns>
        private Location GetLocation(BigInteger Point)
        {
            // A point equal to Center goes to the Left branch.
            if (Point <= Center) return Location.Left;
            else return Location.Right;
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <param name="Range">The range.</param>
        /// <returns>Location.</returns>
        private Location GetLocation(Range<T> Range)
        {
            // A range touching Center at either end counts as Center.
            if (Range.End < Center) return Location.Left;
            else if (Range.Start > Center) return Location.Right;
            else return Location.Center;
        }

        /// <summary>
        /// Adds to lists.
        /// </summary>
        /// <param name="Range">The range.</param>
        private void AddToLists(Range<T> Range)
        {
            CenterStartSorted.Add(Range);
            CenterEndSorted.Add(Range);
        }

        /// <summary>
        /// Intersects the specified point.
        /// </summary>
        /// <param name="Point">The point.</param>
        /// <returns>IEnumerable&lt;Range&lt;T&gt;&gt;.</returns>
        public IEnumerable<Range<T>> Intersect(BigInteger Point)
        {
            var Interessections = new List<Range<T>>();
            Intersect(Interessections, Point);
            // Results are ordered by ascending Size, so the narrowest containing range comes
            // first. Ties keep no fixed order.
            Interessections.Sort((r1, r2) =>
            {
                if (r1.Size == r2.Size) return 0;
                else if (r1.Size > r2.Size) return 1;
                else return -1;
            });
            return Interessections;
        }
        /// <summary>
        /// Intersect algorithm
        /// At each node, we check whether x is left, right or equal to the center point.
        /// If it's equal, then we can check how many intervals contain x by iterating each
        /// and adding to our list until we get to an interval that ends at a lower point than x.
        /// 
        /// If it's to the left, we can loop through the center lists and add them until we encounter
        /// an interval that starts at a point further along than x. We move to the left child tree and recurse.
        /// 
        /// If it's to the right, we can again loop through the center lists and add them until we encounter
        /// an interval that ends at a point further before x. We move to the right child tree and recurse.
        /// </summary>
        /// <param name="Ranges">The ranges.</param>
        /// <param name="Point">The point.</param>
        private void Intersect(List<Range<T>> Ranges, BigInteger Point)
        {
            var t = this;
            while (t != null)
            {
                // In a leaf every range has Size 1, so only an exact Start match contains the
                // point.
                if (t.LastBranch)
                {
                    foreach (var x in t.CenterStartSorted)
                    {
                        if (x.Start == Point) Ranges.Add(x);
                        else if (x.Start > Point) break;
                    }
                    t = null;
                }
                else 
                {
                    switch (t.GetLocation(Point))
                    {
                        case Location.Left:
                            // Every range here contains Center, which is at or above the point, so
                            // End >= Point holds and only Start needs checking.
                            for (int i = 0; i < t.CenterStartSorted.Count; i++)
                            {
                                var x = t.CenterStartSorted[i];
                                if (Point >= x.Start) Ranges.Add(x);
                                else break;
                            }
                            t = t.LeftTree;
                            break;
                        case Location.Right:
                            // Every range here contains Center, which is below the point, so Start
                            // <= Point holds; the scan runs from the largest End.
                            for (int i = t.CenterEndSorted.Count - 1; i >= 0; --i)
                            {
                                var x = t.CenterEndSorted[i];
                                if (Point <= x.End) Ranges.Add(x);
                                else break;
                            }
                            t = t.RightTree;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Class IntervalTreeEnumerator.
        /// Implements the <see cref="IEnumerator{Range{T}}" />
        /// Implements the <see cref="IDisposable" />
        /// </summary>
        /// <seealso cref="IEnumerator{Range{T}}" />
        /// <seealso cref="IDisposable" />
        private class IntervalTreeEnumerator : IEnumerator<Range<T>>
        {
            #region State
            /// <summary>
            /// Class State.
            /// </summary>
            private class State
            {
            /// <summary>
            /// Gets or sets a value indicating whether [did center].
            /// </summary>
            /// <value><c>true</c> if [did center]; otherwise, <c>false</c>.</value>
                public bool DidCenter { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether [did left].
            /// </summary>
            /// <value><c>true</c> if [did left]; otherwise, <c>false</c>.</value>
                public bool DidLeft { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether [did right].
            /// </summary>
            /// <value><c>true</c> if [did right]; otherwise, <c>false</c>.</value>
                public bool DidRight { get; set; }
            /// <summary>
            /// Gets or sets the index.
            /// </summary>
            /// <value>The index.</value>
                public int Index { get; set; }

                /// <summary>
                /// Gets the tree.
                /// </summary>
                /// <value>The tree.</value>
                public IntervalTree<T> Tree { get; }

                /// <summary>
                /// Initializes a new instance of the <see cref="State"/> class.
                /// </summary>
                /// <param name="Tree">The tree.</param>
                public State(IntervalTree<T> Tree)
                {
                    this.Tree = Tree;
                    this.Index = 0;
                    this.DidCenter = false;
                    this.DidLeft = false;
                    this.DidRight = false;
                }
            }
            #endregion

            /// <summary>
            /// Gets the current
            /// </summary>
            public Range<T> Current { get; private set; }
            /// <summary>
            /// Gets the current
            /// </summary>
            object System.Collections.IEnumerator.Current => Current;

            /// <summary>
            /// Gets or sets the root.
            /// </summary>
            /// <value>The root.</value>
            private IntervalTree<T> Root { get; set; }
            /// <summary>
            /// Gets or sets the depth from root.
            /// </summary>
            /// <value>The depth from root.</value>
            private int DepthFromRoot { get; set; }
            /// <summary>
            /// Gets or sets the size of the maximum.
            /// </summary>
            /// <value>The size of the maximum.</value>
            private int MaxSize { get; set; }
            /// <summary>
            /// Gets the tree stack.
            /// </summary>
            /// <value>The tree stack.</value>
            private Stack<State> TreeStack { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="IntervalTreeEnumerator"/> class.
            /// Moves to the first leaf on initialization 
            /// </summary>
            /// <param name="Root">The root.</param>
            public IntervalTreeEnumerator(IntervalTree<T> Root)
            {
                this.Root = Root;
                DepthFromRoot = Root.Depth;
                // Depth is used as the stack's starting capacity, which is enough for the deepest
                // path.
                TreeStack = new Stack<State>(DepthFromRoot);
                Reset();
            }

            /// <summary>
            /// Moves the next.
            /// </summary>
            /// <returns><c>true</c> if there is yet another floor, <c>false</c> otherwise.</returns>
            public bool MoveNext()
            {
                int i = 0;
                while(TreeStack.Count > 0)
                {
                    MaxSize = Math.Max(TreeStack.Count, MaxSize);
                    // Every loop pass either returns, pushes a child or pops, so more passes than
                    // the tree depth in a single call throws.
                    if (i++ > DepthFromRoot) throw new InvalidOperationException("Circuit breaker");

                    var s = TreeStack.Peek();
                    if (!s.DidCenter)
                    {
                        if (s.Index < s.Tree.CenterStartSorted.Count)
                        {
                            Current = s.Tree.CenterStartSorted[s.Index];
                            s.Index++;
                            return true;
                        }
                        else
                        {
                            // Index is set back to 0 once the center list is used up; only
                            // DidCenter tracks progress after that.
                            s.Index = 0;
                            s.DidCenter = true;
                        }
                    }
                    if (s.DidCenter)
                    {
                        if (!s.DidLeft)
                        {
                            s.DidLeft = true;
                            if (s.Tree.LeftTree != null)
                            {
                                TreeStack.Push(new State(s.Tree.LeftTree));
                                continue;
                            }
                        }
                        if (s.DidLeft)
                        {
                            if (!s.DidRight)
                            {
                                s.DidRight = true;
                                if (s.Tree.RightTree != null)
                                {
                                    TreeStack.Push(new State(s.Tree.RightTree));
                                    continue;
                                }
                            }
                            if (s.DidRight)
                            {
                                TreeStack.Pop();
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Resets the sequence to the start
            /// </summary>
            public void Reset()
            {
                TreeStack.Clear();
                TreeStack.Push(new State(Root));
            }

            #region IDisposable Support
            /// <summary>
            /// Disposes this instance.
            /// </summary>
            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }
            #endregion
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>IEnumerator&lt;Range&lt;T&gt;&gt;.</returns>
        public IEnumerator<Range<T>> GetEnumerator()
        {
            return new IntervalTreeEnumerator(this);
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new IntervalTreeEnumerator(this);
        }
    }
}
