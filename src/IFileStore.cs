namespace TALDANIA
{
    /// <summary>
    /// Files are grouped by kind, each kind mapping to a directory.
    /// </summary>
    public interface IFileStore
    {
        bool FileExists(string name, string kind);

        void SaveToFile(string name, string kind, string contents);

        string ContentsOfFile(string name, string kind);

        string FilePathForKind(string kind);

        string FilePathForNameOfKind(string name, string kind);

        /// <summary>
        /// Moves a file between two kinds under the same name.
        /// </summary>
        void MoveFile(string name, string source_kind, string destination_kind);

        void DeleteFile(string name, string kind);

        /**
         * Writes the appropriate directories on the path if they don't already esist.
         *
         * @param path The path to insure has been created.
         */
        void CreatePath(string path);
    }
}
