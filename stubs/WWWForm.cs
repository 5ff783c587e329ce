// Stand-in for UnityEngine.WWWForm (a web form to POST): keeps the fields and files the game adds and turns them
// into the HTTP body, url-encoded when there are only text fields, multipart when there is a file.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        readonly List<(string Field, byte[] Data, string FileName, string MimeType)> m_Files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Files.Add((fieldName, contents, fileName ?? fieldName, mimeType ?? "application/octet-stream"));
        }

        internal HttpContent GetContent()
        {
            if (m_Files.Count == 0)
                return new FormUrlEncodedContent(m_Fields);
            var Multi = new MultipartFormDataContent();
            foreach (var Field in m_Fields)
                Multi.Add(new StringContent(Field.Value), Field.Key);
            foreach (var File in m_Files)
            {
                var Part = new ByteArrayContent(File.Data);
                Part.Headers.ContentType = MediaTypeHeaderValue.Parse(File.MimeType);
                Multi.Add(Part, File.Field, File.FileName);
            }
            return Multi;
        }
    }
}
