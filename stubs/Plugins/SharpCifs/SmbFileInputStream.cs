// Stand-in for SharpCifs.Std: reading a file of an SMB share ("smb://user:password@host/share/..."), which is a file on
// this machine (EzSmb/SmbShares.cs says where).
using System.IO;
using Plugins;

namespace SharpCifs.Smb
{
    public class SmbFileInputStream : FileStream
    {
        public SmbFileInputStream(string url)
            : base(SmbShares.Parts(url) is string[] parts ? SmbShares.LocalPath(parts) : throw new FileNotFoundException(url), FileMode.Open, FileAccess.Read, FileShare.Read)
        {
        }
    }
}
