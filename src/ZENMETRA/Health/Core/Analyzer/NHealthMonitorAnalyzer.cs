/*
 * Reduces each batch of NInfoItem snapshots, which HealthConsumer hands over once enough have
 * gathered, into one snapshot holding the median value of every counter, and passes it to
 * NHealthMonitorSender.AddData. The class plugs into the NConsumer base through overrides:
 * lifecycle hooks that log start and stop with the provider's app name and process id, a worker
 * count of one, a scheduler running at the provider's execution priority, and a per-item action.
 * Errors in that action, other than thread aborts, are logged instead of thrown.
 */
#region Using Directives
using ZENMETRA.Common.Types.Patterns;
using ZENMETRA.Common.Utils.Diagnostics.Tracing;
using ZENMETRA.Common.Utils.Extensions;
using ZENMETRA.Health.Core.Sender;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Health.Resource;
using ZENMETRA.Monitoring.Counters;
using ZENMETRA.Monitoring.Process.Scheduler;
using ZENMETRA.Monitoring.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
#endregion

namespace ZENMETRA.Health.Core.Analyzer
{
    internal class NHealthMonitorAnalyzer_ConsumeItem : NConsumerItem<List<NInfoItem>>
    {
    }

    internal class NHealthMonitorAnalyzer : NConsumer<NHealthMonitorAnalyzer_ConsumeItem, List<NInfoItem>>
    {
        #region Private Fields
        INHealthProvider fProvider = null;
        NHealthMonitorSender fSender = null;
        #endregion

        #region Constructor
        public NHealthMonitorAnalyzer(INHealthProvider provider, NHealthMonitorSender sender)
            : base()
        {
            if (provider.NotAssigned())
                throw new ArgumentNullException("provider");

            if (sender.NotAssigned())
                throw new ArgumentNullException("sender");

            fProvider = provider;
            fSender = sender;
        }
        #endregion

        #region Private Methods
        protected override void BeforeStart()
        {
            NTrace.Instance().Info(HealthResources.StartingStatusAnalyzer.Translate(fProvider.AppName, fProvider.InfoProviderInstance().ProcessID));
        }

        protected override void AfterStart()
        {
            NTrace.Instance().Info(HealthResources.StatusAnalyzerStarted.Translate(fProvider.AppName, fProvider.InfoProviderInstance().ProcessID));
        }

        protected override Lazy<string> SuccessfullyClosedTasksMsg()
        {
            return HealthResources.SuccessfullyClosedTaskStatAnalyzer.Translate();
        }

        protected override Lazy<string> UnknownExOccuredClosingTasksMsg()
        {
            return HealthResources.UnknownErrWhileClosingTasksStatAnalyzer.Translate();
        }

        protected override void BeforeStoppingQueue()
        {
            NTrace.Instance().Info(HealthResources.StoppingStatusAnalyzer.Translate());
        }

        protected override void AfterStopQueuing()
        {
            NTrace.Instance().Info(HealthResources.StatusAnalyzerStopped.Translate(fProvider.AppName, fProvider.InfoProviderInstance().ProcessID));
        }

        /// <summary>
        /// Returns the upper middle element of the sorted values rather than averaging the two
        /// middle ones: for 4 values 1, 2, 3, 4, middle is 4 / 2 = 2 and the result is 3; for 3
        /// values 5, 7, 9 it is 7. Because the result is always one of the input values,
        /// ItemActionExecute can find the counter carrying it by exact float comparison.
        /// </summary>
        private float GetMedian(IEnumerable<float> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            float[] sorted = source.OrderBy(n => n).ToArray();

            // Groups from GroupBy are never empty, so ItemActionExecute never reaches this throw.
            if (sorted.Length == 0)
            {
                throw new InvalidOperationException();
            }

            int middle = sorted.Length / 2;

            return sorted[middle];
        }
        #endregion

        #region Protected Methods override
        protected override int NumberOfWorkers()
        {
            return 1;
        }

        /// <summary>
        /// Gives false for a null or empty batch; ItemActionExecute reads data[0] and needs at
        /// least one item.
        /// </summary>
        protected override bool CanEnterItemAction(List<NInfoItem> data)
        {
            return (!data.IsNullOrEmpty());
        }

        protected override TaskScheduler GetTaskScheduler()
        {
            return new NProcessMonitorScheduler() { Priority = fProvider.ExecutionPriority };
        }

        protected override void ItemActionExecute(List<NInfoItem> data)
        {
            try
            {
                // Flattens every counter of every snapshot in the batch into one list; the result
                // is then built on a root cloned from the first snapshot.
                var allCounterVals = new List<NCounterItemValue>();

                data.ForEach(d => allCounterVals.AddRange(d.Counters));

                var newRoot = data[0].CloneRoot();

                // Groups counters by Category and Name and takes each group's median; three CPU
                // readings 10, 40, 20 give 20.
                var avgVals = allCounterVals.OrderBy(civ => civ.Value).GroupBy(civ => new { civ.Category, civ.Name }, civ => civ.Value)
                    .Select(r => new
                    {
                        CategoryAndName = r.Key, //Category and Name
                        Median = this.GetMedian(r) //Median
                    }).ToList();

                // For each group, adds to the new root the first original counter whose value
                // equals the median, so the result carries a counter object from the batch and not
                // a new one built from the median.
                avgVals.ForEach(mv => newRoot.Counters.Add(allCounterVals.Where(acv => acv.Category == mv.CategoryAndName.Category
                                                                                        && acv.Name == mv.CategoryAndName.Name
                                                                                        && acv.Value == mv.Median).First()));


                //Now send the newRoot to Agent to be consumed...
                fSender.AddData(newRoot);
            }
            catch (Exception ex)
            {
                // Thread aborts are swallowed silently; any other failure is logged and this batch
                // is not passed on.
                if (!ex.ActualExceptionIs<ThreadAbortException>())
                    NTrace.Instance().Error(ex);
            }
        }
        #endregion
    }
}
