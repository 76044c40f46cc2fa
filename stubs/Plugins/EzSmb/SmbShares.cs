// Part of the stand-ins for EzSmb and SharpCifs: where SMB shares are on this machine. A path "host\share\folder\file"
// (also "\\host\share\...", "smb://host/share/...", "smb://user:password@host/share/...") is the local path
// <root>/host/share/folder/file, where <root> is the folder named by the environment variable FENDAFEN_SMB (unset:
// <LocalApplicationData>/FendaFen/smb). User and password are not checked.
using System;
using System.IO;
using System.Linq;

namespace Plugins
{
    static class SmbShares
    {
        public static string Root => Environment.GetEnvironmentVariable("FENDAFEN_SMB") is string root && root.Length > 0 ? root
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendaFen", "smb");

        // The names along the path (host, share, folders, file); null when it names nothing or climbs out ("..").
        public static string[] Parts(string path)
        {
            var text = path ?? "";
            if (text.StartsWith("smb://", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(6);
                int slash = text.IndexOf('/'), at = text.LastIndexOf('@', slash < 0 ? text.Length - 1 : slash);
                if (at >= 0) text = text.Substring(at + 1);
            }
            var parts = text.Replace('/', '\\').Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 0 || parts.Any(p => p == "." || p == "..") ? null : parts;
        }

        public static string LocalPath(string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());
    }
}
