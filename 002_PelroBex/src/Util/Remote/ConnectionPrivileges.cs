namespace PelroBex.Util.Remote
{
	public enum ConnectionPrivileges
	{
		/// <summary>
		/// No explicit values: Administrative is 0, and so it is the default.
		/// </summary>
		Administrative, // Read and write access, includes administrative access
		ReadOnly, // Can read, not write, not administrative
		None // Nothin'
	}
}
