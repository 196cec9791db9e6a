using System.IO;

namespace PelroBex.DocumentRetrieval.Document
{
	/// <summary>
	/// A document a source found, and how to render it into a stream.
	/// </summary>
	public class Document
	{
		public delegate Stream RenderMethod(char[] parameters);

		public delegate long LengthMethod();

		protected RenderMethod mRender;

		public Document(RenderMethod render, LengthMethod length)
		{
			mRender = render;
		}

		public Stream Render(char[] parameters)
		{
			return mRender(parameters);
		}
	}
}
