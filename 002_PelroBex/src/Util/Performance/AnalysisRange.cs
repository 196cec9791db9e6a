/*
 * Serializable selector of the range an analysis covers; three members.
 */
using System;

namespace PelroBex.Util.Performance
{
	[Serializable]
	public enum AnalysisRange
	{
		All,
		OverNx,
		OverNms
	}
}
