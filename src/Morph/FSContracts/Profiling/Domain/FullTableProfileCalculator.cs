/*
 * Profiles a dataset's columns one after another on a thread-pool task and stores each result on
 * its Column. Finished fields are reported in batches: a batch goes out once at least the interval
 * has passed since the start or the last batch. Whatever is left goes out after the last field. A
 * cancelled run stops without a final report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Domain
{
    /// <summary>
    /// Works out the ColumnProfile of every column of a dataset on a background thread, and tells
    /// which fields are done about once per interval (and at the end).
    /// </summary>
    internal sealed class FullTableProfileCalculator
    {
        private readonly Dataset dataset;
        private readonly TimeSpan interval;

        public FullTableProfileCalculator(Dataset dataset, TimeSpan interval)
        {
            this.dataset = dataset;
            this.interval = interval;
        }

        /// <summary>
        /// Raised on the background thread.
        /// </summary>
        public event ProfileCalculatedEventHandler ProfileCalculated;

        public void Start(CancellationToken cancellationToken)
        {
            // Returns at once; if the token is already cancelled, the task may never run.
            Task.Run(() => Calculate(cancellationToken), cancellationToken);
        }

        private void Calculate(CancellationToken cancellationToken)
        {
            List<Field> calculated = new List<Field>();
            Stopwatch watch = Stopwatch.StartNew();
            foreach (Field field in dataset.Fields)
            {
                try
                {
                    field.Column.Profile = FSharpOption<ColumnProfile>.Some(ColumnProfile.Calculate(field.Column, cancellationToken));
                }
                catch (OperationCanceledException)
                {
                    // Fields finished since the last batch keep their Profile but are never
                    // reported.
                    return;
                }
                calculated.Add(field);
                // With a zero interval, every field is reported in its own event.
                if (watch.Elapsed >= interval)
                {
                    ProfileCalculated?.Invoke(this, new ProfileCalculatedEventArgs(calculated));
                    // A new list rather than Clear, because the event args just raised still hold
                    // the previous one.
                    calculated = new List<Field>();
                    watch.Restart();
                }
            }
            if (calculated.Count > 0)
            {
                ProfileCalculated?.Invoke(this, new ProfileCalculatedEventArgs(calculated));
            }
        }
    }

    internal sealed class ProfileCalculatedEventArgs : EventArgs
    {
        public ProfileCalculatedEventArgs(IEnumerable<Field> calculatedFields)
        {
            CalculatedFields = calculatedFields;
        }

        public IEnumerable<Field> CalculatedFields { get; private set; }
    }

    internal delegate void ProfileCalculatedEventHandler(object sender, ProfileCalculatedEventArgs e);
}
