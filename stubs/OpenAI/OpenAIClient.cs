// Stand-in for the OpenAI Unity client (not its code): the images endpoint sends the request to the
// OpenAI API with real HTTP through UnityWebRequest (STANDIN_HOST_MAP can point api.openai.com at
// this machine), downloads the images that the answer names and returns them as textures, keyed by
// where each came from. Without a key it uses OPENAI_API_KEY from the environment, as the client does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OpenAI.Images;
using UnityEngine;
using UnityEngine.Networking;

namespace OpenAI
{
    public class OpenAIClient
    {
        public OpenAIClient(string apiKey)
        {
            ImagesEndPoint = new ImagesEndpoint(apiKey ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY"));
        }

        public ImagesEndpoint ImagesEndPoint { get; }
    }
}

namespace OpenAI.Images
{
    public enum ImageSize { Small, Medium, Large }

    public class ImagesEndpoint
    {
        const string Api = "https://api.openai.com/v1/images/";
        readonly string apiKey;

        internal ImagesEndpoint(string apiKey) { this.apiKey = apiKey; }

        public async Task<IReadOnlyDictionary<string, Texture2D>> CreateImageVariationAsync(Texture2D texture, int numberOfResults = 1, ImageSize size = ImageSize.Large)
        {
            string boundary = "----standin" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            void Part(string name, string fileName, string type, byte[] data)
            {
                string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\""
                    + (fileName != null ? "; filename=\"" + fileName + "\"\r\nContent-Type: " + type : "") + "\r\n\r\n";
                body.Write(Encoding.UTF8.GetBytes(head));
                body.Write(data);
                body.Write(Encoding.UTF8.GetBytes("\r\n"));
            }
            Part("image", "image.jpg", "image/jpeg", texture.EncodeToJPG());
            Part("n", null, null, Encoding.UTF8.GetBytes(numberOfResults.ToString()));
            Part("size", null, null, Encoding.UTF8.GetBytes(size == ImageSize.Small ? "256x256" : size == ImageSize.Medium ? "512x512" : "1024x1024"));
            body.Write(Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));

            var request = new UnityWebRequest(Api + "variations", UnityWebRequest.kHttpVerbPOST,
                new DownloadHandlerBuffer(), new UploadHandlerRaw(body.ToArray()));
            request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=" + boundary);
            if (!string.IsNullOrEmpty(apiKey)) request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            string answer = Encoding.UTF8.GetString(await Send(request));

            var images = new Dictionary<string, Texture2D>();
            foreach (JToken item in JObject.Parse(answer)["data"] ?? new JArray())
            {
                string url = (string)item["url"], b64 = (string)item["b64_json"];
                byte[] bytes = url != null ? await Send(UnityWebRequest.Get(url)) : Convert.FromBase64String(b64);
                var image = new Texture2D(2, 2);
                image.LoadImage(bytes);
                images[url ?? "b64_json/" + images.Count] = image;
            }
            return images;
        }

        /// <summary>Sends the request and gives its body, or throws with the error and the answer, as the client does.</summary>
        static async Task<byte[]> Send(UnityWebRequest request)
        {
            var done = new TaskCompletionSource<bool>();
            request.SendWebRequest().completed += _ => done.SetResult(true);
            await done.Task;
            using (request)
            {
                if (request.result != UnityWebRequest.Result.Success)
                    throw new Exception(request.error + " " + request.url + " " + request.downloadHandler.text);
                return request.downloadHandler.data;
            }
        }
    }
}
