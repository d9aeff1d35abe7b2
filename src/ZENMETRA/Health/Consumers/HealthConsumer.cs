#region Using Directives
using ZENMETRA.Health.Core.Analyzer;
using ZENMETRA.Health.Interfaces;
using ZENMETRA.Monitoring.Interfaces;
using ZENMETRA.Monitoring.Types;
using ZENMETRA.Common.Utils.Extensions;
using System;
using ZENMETRA.Common.Utils.Diagnostics.Tracing;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace ZENMETRA.Health.Consumers
{
    /// <summary>
    /// Status collector is used to collect status information and forward it to the analyzer.
    /// </summary>
    internal class HealthConsumer : INInfoConsumer
    {
        #region Private Fields
        List<NInfoItem> statusBag = new List<NInfoItem>();

        INHealthProvider fProvider = null;
        NHealthMonitorAnalyzer fAnalyzer = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor creates new instance of the status collector.
        /// </summary>
        /// <param name="provider">Status provider which used to configure internal state.</param>
        /// <param name="analyzer">Status analyzer which will receive collected statuses.</param>
        internal HealthConsumer(INHealthProvider provider, NHealthMonitorAnalyzer analyzer)
            : base()
        {
            if (provider.NotAssigned())
                throw new ArgumentNullException("provider");
            if (analyzer.NotAssigned())
                throw new ArgumentNullException("analyzer");

            fProvider = provider;
            fAnalyzer = analyzer;
        }
        #endregion

        #region INInfoConsumer Members

        /// <summary>
        /// Batches incoming items until at least AvgValueCollectionSize are held, then passes the
        /// whole bag on, so a batch can be larger than the threshold (size 10, 8 held, 5 added: all
        /// 13 go).
        /// </summary>
        void INInfoConsumer.ConsumeProcessInfo(NInfoItem[] infoItems)
        {
            statusBag.AddRange(infoItems);

            if (statusBag.Count >= fProvider.AvgValueCollectionSize)
            {
                // The analyzer gets its own copies, because the bag is cleared and reused right
                // after.
                var clones = statusBag.Select(sb => (NInfoItem)sb.Clone()).ToList();

                statusBag.Clear();

                fAnalyzer.AddData(clones);
            }
        }
        #endregion
    }
}
