// Stand-in for Microsoft.Graph.LargeFileUploadTask<T> and UploadResult<T> (Microsoft.Graph.Core; see
// Entities.cs for why): sends the stream to the upload session slice by slice, retrying a failed
// slice up to maxTries times, and reports the bytes sent so far. The slices go to the in-memory
// tenant that created the session, which builds the item once the last slice has arrived.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class UploadResult<T>
    {
        public T ItemResponse { get; set; }
        public bool UploadSucceeded => ItemResponse != null;
    }

    public class LargeFileUploadTask<T> where T : Entity
    {
        private readonly UploadSession session;
        private readonly Stream stream;
        private readonly int maxSliceSize;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize = 5 * 1024 * 1024)
        {
            session = uploadSession;
            stream = uploadStream;
            this.maxSliceSize = maxSliceSize;
        }

        public async Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            long total = stream.Length;
            long offset = 0;
            DriveItem item = null;
            do
            {
                var slice = new byte[(int)Math.Min(maxSliceSize, total - offset)];
                stream.Position = offset;
                for (int read = 0; read < slice.Length;)
                {
                    read += await stream.ReadAsync(slice, read, slice.Length - read);
                }
                for (int tries = 1; ; tries++)
                {
                    try
                    {
                        lock (session.Host)
                        {
                            item = session.Host.UploadSlice(session, offset, slice, total);
                        }
                        break;
                    }
                    catch (ServiceException) when (tries < maxTries)
                    {
                    }
                }
                offset += slice.Length;
                progress?.Report(offset);
            }
            while (offset < total);

            return new UploadResult<T> { ItemResponse = (T)(Entity)item?.Copy<DriveItem>() };
        }
    }
}
