using System;
using System.Net;
using System.IO;
using BelbeVo.Debug;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
    class UpdateWorker
    {
        private MainForm form;
        public UpdateWorker(MainForm form)
        {
            this.form = form;
        }

        public void Run()
        {
            ServerManifest manifest = new ServerManifest();
            String url = @"http://update.softphone.example/client/UpdateVersion.xml";
            String filePath = "UpdateVersion.xml";
            try
            {
                updateManifest(url, filePath);
            }
            catch (Exception excep)
            {
                MyDebug.GetInstance().Write("Unable to dowload server manifest" + excep.Message);
            }
            manifest.Load(filePath);
            String currentVersion = form.getCurrentBuildVersion();
            // Compared number by number (1.10 is newer than 1.9); a manifest that could not be read offers nothing.
            int verCompResult = manifest.AvailableVersion == String.Empty ? 0 : new Version(currentVersion).CompareTo(new Version(manifest.AvailableVersion));

            if (verCompResult < 0) //Update is available
            {
                form.Invoke(form.delegateUpdateAvailable, new object[] { true, manifest});
            }
            else
            {
                form.Invoke(form.delegateUpdateAvailable, new object[] { false, manifest});
            }
        }

        #region --- BASIC UPDATER FOR URLFILES AND MANIFEST ---
        public void updateManifest(String url, String filePath)
        {
            HttpWebResponse response;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add("Translate: f");

            // By setting the credentials to the DefaultCredential, it will use the logged on users information.
            request.Credentials = CredentialCache.DefaultCredentials;

            // Only do the IfModifiedSince Check if the file already exists.
            if (File.Exists(filePath))
            {
                request.IfModifiedSince = lastModFromDisk(filePath);
            }

            try
            {
                // perform the synchronous call.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    HttpWebResponse exresponse = (HttpWebResponse)ex.Response;
                    // Do a second check that the error we got was NotModified, and not some "404 Not found"
                    if (exresponse.StatusCode == HttpStatusCode.NotModified)
                    {
                        ex.Response.Close();
                        return;
                    }
                    else
                    {
                        ex.Response.Close();
                        MyDebug.GetInstance().Write("Error accessing Url " + url);
                        throw;
                    }
                }
                else
                {
                    MyDebug.GetInstance().Write("Error accessing Url " + url);
                    throw;
                }
            }

            Stream responseStream = null;
            try
            {
                // Get the length of the response.
                int streamLength = (int)response.ContentLength;

                // Get the response stream, in preparation for fetching the data in chunks.
                responseStream = response.GetResponseStream();

                CopyStreamToDisk(responseStream, filePath, streamLength);

                // A server may send no Last-Modified: the file keeps its own time then.
                String WebFileLastModified = response.GetResponseHeader("Last-Modified");
                if (WebFileLastModified != String.Empty)
                    File.SetLastWriteTime(filePath, Convert.ToDateTime(WebFileLastModified));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
                if (response != null)
                    response.Close();
            }
        }

        private void CopyStreamToDisk(Stream responseStream, String filePath, int streamLength)
        {
            // Read the stream by 4k chunks
            byte[] buffer = new byte[4096];
            int bufferBytes;
            int bytesWritten = 0;
            FileStream localStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite);
            bufferBytes = responseStream.Read(buffer, 0, 4096);
            while (bufferBytes > 0)
            {
                localStream.Write(buffer, 0, bufferBytes);
                bufferBytes = responseStream.Read(buffer, 0, 4096);
                bytesWritten += 4096;
            }
            localStream.Close();
        }

        public DateTime getLastModTime(String url)
        {
            HttpWebResponse response;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            // Execute a HTTP "HEAD" call. We are only interested in the headers.
            request.Method = "HEAD";
            try
            {
                // perform the synchronous call.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                    ex.Response.Close();
                throw;
            }
            // Convert the Last Modified Header into a DateTime.
            return Convert.ToDateTime(response.GetResponseHeader("Last-Modified"));
        }

        public static DateTime lastModFromDisk(String filePath)
        {
            return new FileInfo(filePath).LastWriteTime;
        }

        #endregion
    }
}
