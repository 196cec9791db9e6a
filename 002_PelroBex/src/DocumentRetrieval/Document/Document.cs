using System.IO;

namespace PelroBex.DocumentRetrieval.Document
{
	/// <summary>
	/// A document a source found: how to render it into a stream, and how long it is.
	/// </summary>
	public class Document
	{
		public delegate Stream RenderMethod(char[] parameters);

		public delegate long LengthMethod();

		protected RenderMethod mRender;
		protected LengthMethod mLength;

		public Document(RenderMethod render, LengthMethod length)
		{
			mRender = render;
			mLength = length;
		}

		public Stream Render(char[] parameters)
		{
			return mRender(parameters);
		}

		public long Length
		{
			get { return mLength(); }
		}
	}
}
