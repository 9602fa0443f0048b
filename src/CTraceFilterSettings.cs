/*
 * Data holder for trace filtering: a default-include flag, included and excluded function lists,
 * and description filters.
 */
using System.Collections.Generic;

namespace IMAlertsStudio {
	internal class CTraceFilterSettings {
		public bool bDefaultInclude;
		public List<string> lFunctionsIncluded;
		public List<string> lFunctionsExcluded;
		public Dictionary<string, string[]> lDescriptionFilters;
	}

}
