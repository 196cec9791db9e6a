/*
 * Serializable choice between rolling mean, rolling total and rolling count.
 */
using System;

namespace PelroBex.Util.Performance
{
	[Serializable]
	public enum AnalysisType
	{
		RollingMean = 0,
		RollingTotal = 1,
		RollingCount = 2
	}
}
