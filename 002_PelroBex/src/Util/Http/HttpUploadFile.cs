using System.IO;
using System.Web;

namespace PelroBex.Util.Http {

	/// <summary>
	/// Contains most of HTTPUploadFile UML.
	/// </summary>
	public struct HttpUploadFile
	{

		/// <summary>
		/// Constructs an upload file from the stream contents,
		/// the specified filename in the post field, and the field name in the multipart/form-data.
		/// </summary>
		/// <param name="contents">Contents of the file.</param>
		/// <param name="fileName">Filename as it will appear in the posted field.</param>
		/// <param name="fieldName">Field name in the data.</param>
		public HttpUploadFile(Stream contents, string fileName, string fieldName)
		{
			Contents = contents;
			FileName = fileName;
			FieldName = fieldName;
		}

		/// <summary>
		/// Converts an HTTP posted file into an HTTP UploadFile.
		/// </summary>
		/// <param name="file">File to convert</param>
		/// <param name="fileName">Filename as it will appear in the posted field.</param>
		/// <param name="fieldName">Field name in the data.</param>
		public HttpUploadFile(HttpPostedFile file, string fileName, string fieldName)
		{
			// The struct holds the request's input stream, not a copy, so it is only usable while
			// the request's posted file is alive.
			Contents = file.InputStream;
			// A null file name falls back to the client-supplied name reduced to its last path
			// segment, because some browsers post full paths.
			this.FileName = fileName!=null ? fileName : Path.GetFileName(file.FileName);
			this.FieldName = fieldName;
		}

		/// <summary>
		/// Converts an HTTP posted file into an HTTP UploadFile, leaving the filename the same.
		/// </summary>
		/// <param name="file">File to convert</param>
		/// <param name="fieldName">Field name in the data.</param>
		public HttpUploadFile(HttpPostedFile file, string fieldName)
		{
			Contents = file.InputStream;
			this.FileName = Path.GetFileName(file.FileName);
			this.FieldName = fieldName;
		}

		/// <summary>
		/// Constructs an upload file object from an actual disk file,
		/// which goes at the specified path, with the filename specified,
		/// and the multipart/form-data field name specified.
		/// </summary>
		/// <param name="pathname">Path on the underlying filesystem</param>
		/// <param name="fileName">Filename as it will appear in the posted field.</param>
		/// <param name="fieldName">Field name in the data.</param>
		public HttpUploadFile(string pathname, string fileName, string fieldName)
		{
			// This opens a file handle immediately. Whoever sends or drops this value must dispose
			// Contents, and copies of the struct share the same stream.
			this.Contents = File.OpenRead(pathname);
			this.FileName = fileName;
			this.FieldName = fieldName;
		}

		/// <summary>
		/// Constructs an upload file object from an actual disk file,
		/// which goes at the specified path, with the filename equal to the name of the file on disk
		/// and the multipart/form-data field name specified.
		/// </summary>
		/// <param name="pathname">Path on the underlying filesystem</param>
		/// <param name="fieldName">Field name in the data.</param>
		public HttpUploadFile(string pathname, string fieldName)
		{
			Contents = File.OpenRead(pathname);
			// The posted name is the on-disk name without its directory, so local paths do not end
			// up in the upload.
			FileName = Path.GetFileName(pathname);
			FieldName = fieldName;
		}

		/// <summary>
		/// Where to upload the contents from; referenced once sent, and then disposed. As the Http File is a struct,
		/// there is no way to determine whether the field has been so and would need to be checked as necessary.
		/// </summary>
		public Stream Contents;

		/// <summary>
		/// The filename that will eventually sent in the given multipart/form-data field.
		/// Determines how will report the file instead of what happens to it here.
		/// </summary>
		public string FileName;

		/// <summary>
		/// The field as sent in the multipart/form-data.
		/// </summary>
		public string FieldName;
	}
}
