// Stand-in for EzSmb: files and folders of SMB shares, which are folders on this machine (SmbShares.cs says where).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugins;

namespace EzSmb
{
    public enum NodeType { Server, Folder, File }

    public class Node
    {
        Node(string[] parts, string localPath, NodeType type)
        {
            FullPath = string.Join("\\", parts);
            Name = parts[parts.Length - 1];
            LocalPath = localPath;
            Type = type;
            Created = type == NodeType.File ? File.GetCreationTime(localPath) : Directory.GetCreationTime(localPath);
        }

        public string Name { get; }
        public string FullPath { get; }
        public NodeType Type { get; }
        public DateTime? Created { get; }
        string LocalPath { get; }

        // The node at the path, or null when there is none (or an exception, when asked to throw).
        public static Task<Node> GetNode(string path, string userName, string password, bool throwException = false)
        {
            var parts = SmbShares.Parts(path);
            var node = parts == null ? null : At(parts);
            if (node == null && throwException) throw new IOException("Ruta SMB no encontrada: " + path);
            return Task.FromResult(node);
        }

        static Node At(string[] parts)
        {
            var local = SmbShares.LocalPath(parts);
            if (File.Exists(local)) return new Node(parts, local, NodeType.File);
            if (Directory.Exists(local)) return new Node(parts, local, parts.Length == 1 ? NodeType.Server : NodeType.Folder);
            return null;
        }

        // The shares of a server, or the files and folders of a folder, whose names match the filter ("*", "*.pdf" ...).
        public Task<Node[]> GetList(string filter = "*", string relatedPath = null)
        {
            var parts = SmbShares.Parts(FullPath + "\\" + relatedPath);
            var folder = parts == null ? null : At(parts);
            if (folder == null || folder.Type == NodeType.File) return Task.FromResult<Node[]>(null);
            var list = Directory.EnumerateFileSystemEntries(folder.LocalPath, filter ?? "*")
                .Select(p => At(parts.Concat(new[] { Path.GetFileName(p) }).ToArray()))
                .Where(n => n != null).OrderBy(n => n.Name, StringComparer.Ordinal).ToArray();
            return Task.FromResult(list);
        }

        public Streams.ReaderStream GetReaderStream() => Type == NodeType.File ? new Streams.ReaderStream(LocalPath) : null;
    }
}

namespace EzSmb.Streams
{
    public class ReaderStream : FileStream
    {
        internal ReaderStream(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read) { }
    }
}
