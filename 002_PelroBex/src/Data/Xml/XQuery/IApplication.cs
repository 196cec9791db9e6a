using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

namespace PelroBex.Data.Xml.XQuery
{
	/// <summary>
	/// COM Interop interfaces used when using the Saxon library
	/// </summary>
	[Guid("F0158B7E-77D2-4365-A0C4-177E84F0CC1D"),
		TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
	public interface IApplication
	{
		/// <summary>
		/// Late-bound calls use this DispId, so it must stay equal to the COM type's ID for XQuery.
		/// </summary>
		[DispId(3)] IXQuery XQuery { get; }
	}
}
