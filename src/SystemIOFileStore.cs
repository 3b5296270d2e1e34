/*
 * Maps a name and a kind to a file under the user's personal folder, with the kind as a subfolder:
 * for example, name 42.mp3 with kind audio resolves to the personal folder, then audio, then
 * 42.mp3. Reads return null for missing files, deletes skip missing files, and saves and moves
 * create the kind folder first.
 */
using System;
using System.Json;
using System.IO;

namespace TALDANIA
{
    public class SystemIOFileStore : IFileStore
    {
        /// <summary>
        /// This is the root for every path and is resolved once per instance.
        /// </summary>
        private String Documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

		public SystemIOFileStore()
		{
        }

        public string ContentsOfFile(string name, string kind)
        {
            // A missing file gives null instead of an exception; callers that parse the result
            // check FileExists first.
            if (!FileExists(name, kind))
            {
                return null;
            }
            else
            {
                var fullFilePathForName = FilePathForNameOfKind(name, kind);
                return File.ReadAllText(fullFilePathForName);
			}
        }

        public bool FileExists(string name, string kind)
        {
			var fullFilePathForName = FilePathForNameOfKind(name, kind);
            return File.Exists(fullFilePathForName);
        }

        public void SaveToFile(string name, string kind, string contents)
        {
			var fullFilePathForName = FilePathForNameOfKind(name, kind);
			// The kind folder is created first so that the first save of a kind does not fail.
			CreatePath(FilePathForKind(kind));
            File.WriteAllText(fullFilePathForName, contents);
        }

        public void MoveFile(string name, string source_kind, string destination_kind)
        {
            var source = FilePathForNameOfKind(name, source_kind);
            var destination = FilePathForNameOfKind(name, destination_kind);
            CreatePath(FilePathForKind(destination_kind));
            // File.Move throws if the destination already exists or the source is missing, which
            // is why callers delete the target before moving.
            File.Move(source, destination);
        }

        public void DeleteFile(string name, string kind)
        {
            var fullFilePathForName = FilePathForNameOfKind(name, kind);
            if (File.Exists(fullFilePathForName))
            {
                File.Delete(fullFilePathForName);    
            }
        }

        public void CreatePath(string path) {
			if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public String FilePathForKind(string kind) {
            var kindPath = Path.Combine(Documents, kind);
            return kindPath;
        }

        public String FilePathForNameOfKind(string name, string kind) {
			var kindPath = Path.Combine(kind, name);
            var filePathForName = Path.Combine(Documents, kindPath);
            return filePathForName;
        }
    }
}
