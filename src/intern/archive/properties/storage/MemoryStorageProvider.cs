namespace seldelio.sm3.intern.archive.properties.storage
{
	using System;

	/// <summary>
	/// Memory storage provider.
	/// </summary>
	/// <seealso cref= IStorageProvider </seealso>
	public class MemoryStorageProvider : IStorageProvider
	{
		/// <summary>
		/// Store properties for the whole workspace.
		/// </summary>
		public virtual void storeWorkspaceProperties(IProperties properties)
		{
		}

		/// <summary>
		/// Store properties for the given folder.
		/// </summary>
		public virtual void storeFolderProperties(string folderPath, IProperties properties)
		{
		}

		/// <summary>
		/// Store properties for the given project.
		/// </summary>
		public virtual void storeProjectProperties(string projectName, IProperties properties)
		{
		}

		/// <summary>
		/// Load properties for the whole workspace.
		/// </summary>
		public virtual void loadWorkspaceProperties(IProperties properties)
		{
		}

		/// <summary>
		/// Load properties for the given folder.
		/// </summary>
		public virtual void loadFolderProperties(string folderPath, IProperties properties)
		{
		}

		/// <summary>
		/// Load properties for the given project.
		/// </summary>
		public virtual void loadProjectProperties(string projectName, IProperties properties)
		{
		}

		/// <summary>
		/// Delete properties for the whole workspace.
		/// </summary>
		public virtual void deleteWorkspaceProperties()
		{
		}

		/// <summary>
		/// Delete properties for the given folder.
		/// </summary>
		public virtual void deleteFolderProperties(string folderPath)
		{
		}

		/// <summary>
		/// Delete properties for the given project.
		/// </summary>
		public virtual void deleteProjectProperties(string projectName)
		{
		}

	}

}
