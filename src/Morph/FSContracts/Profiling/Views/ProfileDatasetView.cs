using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// The field views of a dataset and the rows that pass every view's applied selection. Each
    /// view counts the rows that pass every other view.
    /// </summary>
    internal sealed class ProfileDatasetView
    {
        private readonly Dataset dataset;
        private readonly List<ProfileFieldView> views = new List<ProfileFieldView>();
        private List<int> filteredRows;

        public ProfileDatasetView(Dataset dataset)
        {
            this.dataset = dataset;
            filteredRows = Enumerable.Range(0, dataset.Length).ToList();
            FilteredDataset = new SubsetDataset(dataset, filteredRows);
        }

        /// <summary>
        /// Raised for each view whose counts were worked out again.
        /// </summary>
        public event EventHandler<ProfileFieldViewEventArgs> ProfileFieldViewCountsUpdated;

        /// <summary>
        /// The rows that pass every applied selection.
        /// </summary>
        public IDataset FilteredDataset { get; private set; }

        /// <summary>
        /// The number of rows of the whole dataset.
        /// </summary>
        public int TotalCount
        {
            get { return dataset.Length; }
        }

        public IEnumerable<ProfileFieldView> GetProfileFieldViews()
        {
            return views;
        }

        public ProfileFieldView CreateProfileFieldView(int fieldIndex, CancellationToken cancellationToken)
        {
            ProfileFieldView view = new ProfileFieldView(dataset, fieldIndex);
            views.Add(view);
            Recount(cancellationToken);
            return view;
        }

        public void RemoveProfileFieldView(ProfileFieldView view, CancellationToken cancellationToken)
        {
            views.Remove(view);
            if (view.AffectsFilteredDataset())
            {
                Recount(cancellationToken);
            }
        }

        /// <summary>
        /// Returns whether a removed view filtered the rows.
        /// </summary>
        public bool RemoveAllProfileFieldViews(CancellationToken cancellationToken)
        {
            bool affected = views.Any(view => view.AffectsFilteredDataset());
            views.Clear();
            Recount(cancellationToken);
            return affected;
        }

        /// <summary>
        /// Applies the pending selection of the view; returns whether the filtered rows changed.
        /// </summary>
        public bool Apply(ProfileFieldView view, CancellationToken cancellationToken)
        {
            return Apply(new[] { view }, cancellationToken);
        }

        public bool Apply(ProfileFieldView[] viewsToApply, CancellationToken cancellationToken)
        {
            foreach (ProfileFieldView view in viewsToApply)
            {
                view.Apply();
            }
            return Recount(cancellationToken);
        }

        /// <summary>
        /// Selects or unselects, in its column's view, the value of a cell of the filtered dataset.
        /// </summary>
        public void Select(DatasetSelectionMode mode)
        {
            ProfileFieldView view = views.FirstOrDefault(v => v.FieldIndex == mode.Column);
            if (view != null)
            {
                view.SetSelected(new[] { FilteredDataset[mode.Column, mode.Row] }, mode.Selected);
            }
        }

        /// <summary>
        /// Counts the values of every view again, finds the rows that pass and tells each view's
        /// listeners. Returns whether the rows changed.
        /// </summary>
        private bool Recount(CancellationToken cancellationToken)
        {
            foreach (ProfileFieldView view in views)
            {
                view.ResetCounts();
            }

            List<int> rows = new List<int>();
            for (int row = 0; row < dataset.Length; row++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                List<ProfileFieldView> failed = views.Where(view => !view.Passes(dataset[view.FieldIndex, row])).Take(2).ToList();
                if (failed.Count == 0)
                {
                    rows.Add(row);
                }
                foreach (ProfileFieldView view in failed.Count == 0 ? views : failed.Count == 1 ? failed : new List<ProfileFieldView>())
                {
                    view.Count(dataset[view.FieldIndex, row]);
                }
            }

            foreach (ProfileFieldView view in views)
            {
                view.UpdateLines(cancellationToken);
            }

            bool changed = !rows.SequenceEqual(filteredRows);
            if (changed)
            {
                filteredRows = rows;
                FilteredDataset = new SubsetDataset(dataset, rows);
            }
            foreach (ProfileFieldView view in views)
            {
                ProfileFieldViewCountsUpdated?.Invoke(this, new ProfileFieldViewEventArgs(view));
            }
            return changed;
        }
    }

    internal sealed class ProfileFieldViewEventArgs : EventArgs
    {
        public ProfileFieldViewEventArgs(ProfileFieldView view)
        {
            View = view;
        }

        public ProfileFieldView View { get; private set; }
    }

    /// <summary>
    /// Some rows of a dataset, with all its columns.
    /// </summary>
    internal sealed class SubsetDataset : IDataset
    {
        private readonly Dataset dataset;
        private readonly List<int> rows;

        public SubsetDataset(Dataset dataset, List<int> rows)
        {
            this.dataset = dataset;
            this.rows = rows;
        }

        public IField[] Fields
        {
            get { return dataset.Fields; }
        }

        public int Length
        {
            get { return rows.Count; }
        }

        public int Width
        {
            get { return dataset.Width; }
        }

        public Cell this[int column, int row]
        {
            get { return dataset[column, rows[row]]; }
        }
    }
}
