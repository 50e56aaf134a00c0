// Stand-in for Unity's web requests (UnityEngine.Networking): a multipart/form-data POST sent with HttpClient,
// only the members that the add-on calls. Not Unity itself.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = System.Text.Encoding.UTF8.GetBytes(data ?? string.Empty);
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => null;
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.fileName = fileName;
            this.contentType = contentType;
        }

        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = string.Empty;
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task sending;

        internal UnityWebRequestAsyncOperation(Task sending)
        {
            this.sending = sending;
        }

        /// <summary>
        /// Blocks the calling thread until the POST finishes. Unity has no such call; its operation
        /// instead lets a yielding coroutine resume on a later frame.
        /// </summary>
        internal override void Wait()
        {
            sending.GetAwaiter().GetResult();
        }
    }

    public class UnityWebRequest : System.IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private readonly List<IMultipartFormSection> sections;
        private MultipartFormDataContent form;

        private UnityWebRequest(string url, List<IMultipartFormSection> sections)
        {
            this.url = url;
            this.sections = sections;
        }

        public bool chunkedTransfer { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public float uploadProgress { get; private set; }
        public float downloadProgress { get; private set; }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            return new UnityWebRequest(uri, multipartFormSections);
        }

        /// Releases the form that the request sent.
        public void Dispose()
        {
            form?.Dispose();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation(Send());
        }

        private async Task Send()
        {
            form = new MultipartFormDataContent();
            foreach (IMultipartFormSection section in sections)
            {
                var part = new ByteArrayContent(section.sectionData);
                if (section.fileName == null)
                {
                    form.Add(part, section.sectionName);
                    continue;
                }
                part.Headers.ContentType = MediaTypeHeaderValue.Parse(section.contentType);
                form.Add(part, section.sectionName, section.fileName);
            }
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
            request.Headers.TransferEncodingChunked = chunkedTransfer;
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                                                                 .ConfigureAwait(false);
                // Progress stays 0 until the response headers arrive and then jumps to 1, and
                // after a network error both stay 0. Unity, by contrast, reports fractions while
                // data moves.
                uploadProgress = 1;
                downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                downloadProgress = 1;
                isHttpError = !response.IsSuccessStatusCode;
                error = isHttpError ? $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}" : null;
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            finally
            {
                isDone = true;
            }
        }
    }
}
