/*
 * Pairs a source list of T1 with a target list of T2; both are fixed at construction and exposed
 * read-only, with no conversion logic here.
 */
using System.Collections.Generic;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class ConvertingData<T1, T2>
    {
        private IList<T1> sourceList;
        private IList<T2> targetList;

        public IList<T1> SourceList
        {
            get { return sourceList; }
        }

        public IList<T2> TargetList
        {
            get { return targetList; }
        }

        /// <summary>
        /// Stores the two list references exactly as passed, and neither is checked for null.
        /// </summary>
        public ConvertingData(IList<T1> sourceList, IList<T2> targetList)
        {
            this.sourceList = sourceList;
            this.targetList = targetList;
        }
    }

}
