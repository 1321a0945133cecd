/*
 * Fetches a URL on a background task and exposes the result for polling. The constructor starts
 * the request at once, and sends RequestData as a POST body when it is non-null. The worker reads
 * the response into a pooled buffer and then sets a locked ready flag. Callers poll IsRady before
 * reading ResponseData and ResponseLenght. The finalizer gives the buffer back to the pool.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Threading;

namespace XNA_Car_Game
{
    class HTTPClient
    {
        string Url;
        bool Rady =false;
        object RadyLocker = new object();
        public byte[] RequestData;
        public byte[] ResponseData;
        /// <summary>
        /// Stays -1 until a body has been read, and is also set to -1 when the body filled the
        /// whole pooled buffer.
        /// </summary>
        public int ResponseLenght =-1;
        WebRequest wrq;
        public HTTPClient(string _Url, byte[] _ReqvestData = null)
        {
            RequestData = _ReqvestData;
            Url = _Url;
            Task.Factory.StartNew(() => ReqvestTread());
        }



        static private void test_f(IAsyncResult asynchronousResult)
        {

        }
        private void ReqvestTread()
        {
            ReqvestTread(null);
        }
        /// <summary>
        /// Any exception from the request is swallowed, so the ready flag is set on failure too.
        /// Callers tell failure apart by ResponseLenght still being -1.
        /// </summary>
        private void ReqvestTread(IAsyncResult asynchronousResult)
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            wrq= WebRequest.Create(Url);
            try
            {
                if (RequestData != null)
                {
                    wrq.Method = "POST";
                            using (Stream requestStream=wrq.GetRequestStream())
                            {
                                requestStream.Write(RequestData, 0, RequestData.Length);
                                requestStream.Close();
                            }
                }    
                using (WebResponse response = wrq.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        ResponseData = Car_Engine.MemoryPool.GetArray();
                        ReadFully(responseStream, ResponseData, out ResponseLenght);
                    }
                }
               
            }
            catch { }
            // Set only after ResponseData and ResponseLenght are written, so a true IsRady means
            // both can be read.
            lock (RadyLocker)
            {
                Rady = true;
            }
        }
        public bool IsRady()
        {
            lock (RadyLocker)
            {
                return Rady;
            }
        }
        /// <summary>
        /// Returns the pooled buffer when the client is collected, so ResponseData should not be
        /// used once the client is unreachable.
        /// </summary>
        ~HTTPClient()
        {
            if (ResponseData != null)
            {
                Car_Engine.MemoryPool.FreeArray(ResponseData);
            }
            
        }

        /// <summary>
        /// Copies a stream of any length into a new array, in 16 KB chunks.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Fills _OutArray from the start and reports the byte count. A body that fills the array
        /// exactly, such as 8 bytes into an 8-byte array, gives -1, since there is no room left to
        /// tell whether more data followed.
        /// </summary>
        private void ReadFully(Stream input, byte[] _OutArray, out int _Lenght)
        {
            int readlen;
            int counter=0;
            while ((readlen = input.Read(_OutArray, counter, _OutArray.Length - counter)) > 0)
            {
                counter += readlen;
                if (_OutArray.Length - counter <= 0)
                {
                    _Lenght = -1;
                    return;
                }
            }
            _Lenght = counter;
        }
    }
}
