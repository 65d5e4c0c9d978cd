// Stand-in for UnityEngine.Networking.UnityWebRequest, UnityWebRequestAsyncOperation and DownloadHandler (the engine's web requests): a GET sent on a background task, waited on as an AsyncOperation.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        readonly string m_Url;
        readonly DownloadHandler m_DownloadHandler;
        WebTransfer m_Transfer;

        UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            m_Url = url;
            m_DownloadHandler = downloadHandler;
        }

        /// <summary>A GET request whose response body is kept in its download handler.</summary>
        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandler());
        }

        public DownloadHandler downloadHandler { get { return m_DownloadHandler; } }

        /// <summary>Starts the request; the operation is done when the response or an error has come.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            WebTransfer transfer = new WebTransfer(m_Url);
            m_Transfer = transfer;
            m_DownloadHandler.m_Transfer = transfer;
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            operation.m_IsDone = () => transfer.IsDone;
            operation.m_Progress = () => transfer.Progress;
            transfer.Start();
            return operation;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }

    public class DownloadHandler
    {
        internal WebTransfer m_Transfer;

        internal DownloadHandler() { }

        /// <summary>The bytes received so far; null before the request is sent.</summary>
        public byte[] data { get { return m_Transfer == null ? null : m_Transfer.Data; } }
    }
}
