// Stand-in for UnityEngine.WWW (the engine's legacy download class): a GET started at construction, waited on with yield return, read through isDone, error, text and bytes.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebTransfer m_Transfer;

        public WWW(string url)
        {
            m_Transfer = new WebTransfer(url);
            m_Transfer.Start();
        }

        public string url { get { return m_Transfer.url; } }

        public bool isDone { get { return m_Transfer.IsDone; } }

        public override bool keepWaiting { get { return !m_Transfer.IsDone; } }

        /// <summary>How far the download is, 0 to 1; 0 while the size is unknown, 1 once done.</summary>
        public float progress { get { return m_Transfer.Progress; } }

        public int bytesDownloaded { get { return (int)m_Transfer.Received; } }

        /// <summary>
        /// Null while running and after a success. After a failure, the transport error
        /// ("Cannot connect to destination host"...) or the HTTP status, e.g. "404 Not Found".
        /// </summary>
        public string error
        {
            get
            {
                if (!m_Transfer.IsDone) return null;
                if (m_Transfer.NetworkError != null) return m_Transfer.NetworkError;
                long code = m_Transfer.ResponseCode;
                if (code >= 400) return code + " " + m_Transfer.ReasonPhrase;
                return null;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (!WaitUntilDoneIfPossible()) return new byte[0];
                if (m_Transfer.NetworkError != null) return new byte[0];
                return m_Transfer.Data;
            }
        }

        public string text
        {
            get
            {
                if (!WaitUntilDoneIfPossible()) return "";
                if (m_Transfer.NetworkError != null) return "";
                return m_Transfer.Text;
            }
        }

        /// <summary>Replaces the texture's contents with the downloaded JPG or PNG image.</summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (!WaitUntilDoneIfPossible()) return;
            if (m_Transfer.NetworkError != null)
            {
                Debug.LogError("Cannot load image: download failed");
                return;
            }
            texture.LoadImage(m_Transfer.Data);
        }

        /// <summary>Stops the download if it is still running.</summary>
        public void Dispose()
        {
            m_Transfer.Abort();
        }

        /// <summary>
        /// As in the engine, reading a local file that is still loading waits for it; reading a
        /// web download that is still running logs an error and gives nothing.
        /// </summary>
        bool WaitUntilDoneIfPossible()
        {
            if (m_Transfer.IsDone) return true;
            if (m_Transfer.IsLocal)
            {
                m_Transfer.Wait();
                return true;
            }
            Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
            return false;
        }
    }
}
