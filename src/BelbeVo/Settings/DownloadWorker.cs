/*
 * Downloads an update package on a worker thread and reports back to the update form. Run reads
 * the server manifest for the package URL, clears old copies in the temp folder and has updateFile
 * fetch the package into a file whose name ends in an underscore. CopyStreamToDisk writes that
 * file in 4096-byte blocks, reporting progress and polling the stop event after each block. Only a
 * finished download is renamed to its final name and passed to the form. Failures go to the form's
 * failure delegate, and a stop leaves the underscored file in place.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace BelbeVo.Settings
{
    class DownloadWorker
    {
		/// <summary>
		/// Set by CopyStreamToDisk when the stop event fires, so Run skips the rename and the
		/// finished notice.
		/// </summary>
		bool downloadAborted;
		/// <summary>
		/// Signalled by the caller to ask for a stop; the copy loop polls it after each block and
		/// never blocks on it.
		/// </summary>
		ManualResetEvent eventStop;
        /// <summary>
        /// Set here once the copy loop has closed the file after a stop, so the caller knows the
        /// worker is done.
        /// </summary>
        ManualResetEvent eventStopped;
		frmNewVersion form;
		
		public DownloadWorker(frmNewVersion form, ManualResetEvent eventStop, ManualResetEvent eventStopped )
        {
			this.form = form;
            this.eventStop    = eventStop;
            this.eventStopped = eventStopped;
			
			downloadAborted = false;
        }

        public void Run()
        {
			ServerManifest serverManifest = new ServerManifest();

			serverManifest.Load("http://update.example/softphone/UpdateVersion.xml");

			string applicationUrl = serverManifest.ApplicationUrl;

			// The file name is everything after the last '/': a URL ending in "/pkg/setup.exe"
			// gives "%temp%\setup.exe", which is downloaded first as "setup.exe_".
			string tempPath = Environment.GetEnvironmentVariable("temp");
			tempPath += @"\";

			tempPath	= tempPath + applicationUrl.Remove(0,applicationUrl.LastIndexOf("/")+1);
			// File.Delete does not throw for a missing file, so both old copies are cleared
			// whether or not they exist; because the underscored file is gone, updateFile sends no
			// If-Modified-Since on this path.
			File.Delete(tempPath);
			File.Delete(tempPath + "_");
			
			try
			{
				updateFile(applicationUrl, tempPath + "_");
			}
			catch (Exception ex)
			{
				Debug.MyDebug.GetInstance().Write("Unable to download update");
				// Invoke runs the form's delegate on the form's own thread, as WinForms requires
				// for control updates, and blocks until the delegate returns.
				form.Invoke(form.delegateDownloadFailed, new object[1] {ex.Message});
				
				return;				
			}

			if (downloadAborted == true)
				return;

			Debug.MyDebug.GetInstance().Write("Downloading updates");
			try
			{
				// If the server answered 304, updateFile wrote nothing, so this Move finds no
				// source and the IOException handler below reports the failure.
				File.Move(tempPath + "_", tempPath);

				form.Invoke(form.delegateDownloadFinished, new object[1] {tempPath});						
			}
			catch (IOException ex)
			{
				Debug.MyDebug.GetInstance().Write("Unable to find the downloaded file, returning");
				form.Invoke(form.delegateDownloadFailed, new object[1] {ex.Message});
			}
		}
        public void updateFile( String url, String filePath )
        {
            HttpWebResponse response;
        

            // Create a request
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

            request.Headers.Add("Translate: f");

            // Set use of default credentials (NTLM)
            request.Credentials = CredentialCache.DefaultCredentials;

            // The local file's write time becomes the request condition; a 304 answer then leaves
            // the file untouched.
            if (File.Exists(filePath))
                request.IfModifiedSince = lastModFromDisk(filePath);

            // Attempt to get the response.
            try
            {
                response = (HttpWebResponse) request.GetResponse();                                
            }
            catch (WebException webException)
            {
                // Return couldn't connect failure if there is no response
                // this indicates that the pipe is broken.
                // Else continue, because "not modified" is equivalent to 
                // everything fine.
                if (webException.Response == null)
                    throw;

                HttpWebResponse webresponse = (HttpWebResponse) webException.Response;
                if (webresponse.StatusCode == HttpStatusCode.NotModified)
                {
                    // Not Modified
                    webException.Response.Close();
                    return;
                }
                else
                {
                    webException.Response.Close();
                    // Some other webException, pass it on.
                    throw;
                }
            }
            Stream responseStream = null;
            try
            {
                // ContentLength is -1 when the server sends no length; the value is only passed on
                // for the progress display.
                int streamLength = (int) response.ContentLength;

                // Retrieve response stream.
                responseStream = response.GetResponseStream();

                CopyStreamToDisk(responseStream, filePath, streamLength);

                // A server may send no Last-Modified: the file keeps its own time then.
                string lastMod = response.GetResponseHeader( "Last-Modified" );
                // GetResponseHeader returns an empty string for a missing header; otherwise the
                // server's time is copied onto the file, so a later If-Modified-Since built from
                // the disk time matches it.
                if (lastMod != string.Empty)
                    File.SetLastWriteTime(filePath, Convert.ToDateTime(lastMod));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Close streams and response.
                if (responseStream != null)
                    responseStream.Close();

                if (response != null)
                    response.Close();
            }
        
        }

		/// <summary>
		/// Copies the stream to filePath, replacing any existing file, until Read returns 0 or the
		/// stop event is set.
		/// </summary>
		private void CopyStreamToDisk(Stream responseStream, string filePath, int streamLength)
		{
			byte[] buffer = new byte[4096];
			int bytesReceived;
		    int bytesWritten = 0;
					
			// Open file for writing.
			FileStream fileStream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite);

			bytesReceived = responseStream.Read(buffer, 0, 4096);

			while ( bytesReceived > 0 )
			{
				fileStream.Write(buffer, 0, bytesReceived);
				bytesReceived = responseStream.Read(buffer, 0, 4096);

				//Write progress to screen.
				form.Invoke(form.delegateUpdateProgressBar, new object[2] { bytesWritten, streamLength});
				
				bytesWritten = bytesWritten + 4096;

				// WaitOne with a zero timeout polls without blocking; on a stop the file is
				// closed, the abort flag is set and eventStopped is signalled before the early
				// return.
				if (eventStop.WaitOne(0,true))
				{
					fileStream.Close();
					downloadAborted = true;
					eventStopped.Set();
					return;
				}
			}

			fileStream.Close();
		}

        /// <summary>
        /// Sends a HEAD request so only headers come back, and parses the Last-Modified header as a
        /// DateTime.
        /// </summary>
        public DateTime getLastModTime(String url)
        {
            HttpWebResponse response;
            // Create instance of WebRequest class.
            HttpWebRequest myRequest = (HttpWebRequest) WebRequest.Create(url);
            myRequest.Method = "HEAD";

            // Attempt to get the response.
            try
            {
                response = (HttpWebResponse) myRequest.GetResponse();
            }
            catch (WebException webException)
            {
                // Return couldn't connect failure if there is no response
                // this indicates that the pipe is broken.
                if ( webException.Response != null )
                    webException.Response.Close();
                throw;
            }

            return Convert.ToDateTime(
                response.GetResponseHeader( "Last-Modified" ) );
        }

        /// <summary>
        /// Local last write time, which updateFile sets from the server's Last-Modified header.
        /// </summary>
        public static DateTime lastModFromDisk(String filePath)
        {
            return new FileInfo(filePath).LastWriteTime;
        }
    }
}
