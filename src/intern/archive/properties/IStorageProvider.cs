using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties {

	/// <summary>
	/// Used by <see cref="IProperties"/> to load / store its properties.
	/// </summary>
	public interface IStorageProvider {
		/// <summary>
		/// Stores the properties for the workspace level.
		/// </summary>
		/// <param name="properties">The properties to store.</param>
		void storeWorkspaceProperties(IProperties properties);

		/// <summary>
		/// Stores the properties for a certain folder.
		/// </summary>
		/// <param name="folderPath">The folder to store the properties for.</param>
		/// <param name="properties">The properties to store.</param>
		void storeFolderProperties(string folderPath, IProperties properties);

		/// <summary>
		/// Stores the properties for a certain project.
		/// </summary>
		/// <param name="projectName">The project to store the properties for.</param>
		/// <param name="properties">The properties to store.</param>
		void storeProjectProperties(string projectName, IProperties properties);

		/// <summary>
		/// Loads the properties for the workspace level into <paramref name="properties"/>.
		/// </summary>
		/// <param name="properties">The properties which should contain the loaded properties.</param>
		void loadWorkspaceProperties(IProperties properties);

		/// <summary>
		/// Loads the properties for a certain folder into <paramref name="properties"/>.
		/// </summary>
		/// <param name="folderPath">The folder to load the properties for.</param>
		/// <param name="properties">The properties which should contain the loaded properties.</param>
		void loadFolderProperties(string folderPath, IProperties properties);

		/// <summary>
		/// Loads the properties for a certain project into <paramref name="properties"/>.
		/// </summary>
		/// <param name="projectName">The project to load the properties for.</param>
		/// <param name="properties">The properties which should contain the loaded properties.</param>
		void loadProjectProperties(string projectName, IProperties properties);

		/// <summary>
		/// Deletes the workspace properties.
		/// </summary>
		void deleteWorkspaceProperties();

		/// <summary>
		/// Deletes the properties for a certain folder.
		/// </summary>
		/// <param name="folderPath">The folder to delete the properties for.</param>
		void deleteFolderProperties(string folderPath);

		/// <summary>
		/// Deletes the properties for a certain project.
		/// </summary>
		/// <param name="projectName">The project to delete the properties for.</param>
		void deleteProjectProperties(string projectName);
	}
}
