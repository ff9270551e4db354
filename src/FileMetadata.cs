/*
 * Describes one save file for listing and sorting: its name, extension, last write time and
 * source.
 */
using System;
using System.IO;
using System.Xml.Serialization;

public class FileMetadata {
    public string name;
    public string extension;
    public DateTime dateLastWritten;
    public FileSource fileSource;
    public string linkedRemoteFile;

    public FileMetadata() {}

    /// <summary>
    /// Takes the name without its extension and the write time in UTC; linkedRemoteFile stays null.
    /// </summary>
    public FileMetadata(FileInfo fileInfo, FileSource fileSource) {
        name = Path.GetFileNameWithoutExtension(fileInfo.Name);
        dateLastWritten = fileInfo.LastWriteTimeUtc;
        extension = fileInfo.Extension;
        this.fileSource = fileSource;
    }
}
