/*
 * Turns a text prompt or a camera texture into an image from the OpenAI image service, then shows
 * it on a material with a pop-in scale tween and a sound. Generate uses canGenerate so only one
 * text request runs at a time. Its coroutine posts the prompt, reads the first result URL,
 * downloads that texture and hands it to ShowImage, which reopens the gate. The variation and
 * selfie methods go through the OpenAI client library instead and also end in ShowImage. Update
 * shrinks the image away again once imageTimer, which ShowImage resets, passes showImageDuration.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

using OpenAI;
using OpenAI.Images;
using System;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using UnityEngine.Rendering;
using System.Text;

using DG.Tweening;
using Newtonsoft.Json;


public class DALLEImageGenerator : MonoBehaviour
{
    private const string ApiEndpoint = "https://api.openai.com/v1/images/generations";
    private const string VariationsEndpoint = "https://api.openai.com/v1/images/variations";

    [Header("OpenAI API Settings")]
    [SerializeField]
    string apiKey;

    [SerializeField]
    string apiUrl = "https://api.openai.com/v1/images/generations";

    [SerializeField]
    string variationsUrl = "https://api.openai.com/v1/images/variations";
    [Header("Image Settings")]
    [SerializeField]
    int size = 256;
    [SerializeField]
    int imageHeight = 256;

    [Header("Prompt Settings")]
    [SerializeField]
    string promptDebug = "a hologram of a cartoon rabbit";

    /// <summary>
    /// Holds the last image from a prompt or selfie and is null until one arrives;
    /// GenerateVariation sends it as its source image.
    /// </summary>
    public Texture2D  generatedImage;
    public Texture2D variationImage;
    public Material renderMat;

    /// <summary>
    /// Cleared when Generate starts a request and set again in ShowImage or in either failure
    /// branch of GenerateImage, so the gate stays closed through both network round trips.
    /// </summary>
    public bool canGenerate = true;
    public GameObject imageObject;

    Vector3 initScale;
    
    public AudioSource src;
    public AudioClip generateClip;

    float imageTimer;
    public float showImageDuration = 30f;

    public SelfieCamera selfieCamera;

    void Awake() 
    {
        // The key set in the inspector is used; without one it is null, with which the OpenAI
        // client takes its default authentication.
        if (string.IsNullOrEmpty(apiKey)) apiKey = null;
        selfieCamera = FindObjectOfType<SelfieCamera>();

        // The authored scale is recorded before the object is collapsed to zero, so the object is
        // active but invisible until ShowImage tweens it back to initScale.
        initScale = imageObject.transform.localScale;
        imageObject.transform.localScale = Vector3.zero;
        imageObject.SetActive(true);

        if(src == null){
            // Fallback source so the PlayOneShot calls in GenerateImage and ShowImage have a
            // component to play on; it starts with default settings.
            src = gameObject.AddComponent<AudioSource>();
        }
    }
    void Update() {
        // The timer runs every frame whether or not an image is shown. ShowImage zeroes it, so an
        // image stays up for showImageDuration seconds (30 by default) before the half-second
        // shrink. After firing, the timer restarts, so the shrink is issued again every period
        // even on an object that is already hidden.
        imageTimer += Time.deltaTime;
        if(imageTimer > showImageDuration){
            print("hide");
            imageTimer = 0;
            imageObject.transform.DOScale(Vector3.zero, 0.5f);
        }
    }

    public void Generate(string prompt)
    {
        if(canGenerate){
            canGenerate = false;
            StartCoroutine(GenerateImage(prompt));
        }      
    }

    /// <summary>
    /// Builds a grayscale copy whose brightness is the weighted luma of each source pixel, read
    /// with GetPixel, so the source texture must be readable. Pure red (1,0,0) becomes 0.299 and
    /// white stays 1.
    /// </summary>
    Texture2D GenerateDepthMap(Texture2D sourceImage)
    {
        // Create a new Texture2D to hold the depth map
        Texture2D depthMap = new Texture2D(sourceImage.width, sourceImage.height);

        // Iterate over each pixel in the source image
        for (int y = 0; y < sourceImage.height; y++)
        {
            for (int x = 0; x < sourceImage.width; x++)
            {
                // Get the pixel color
                Color pixelColor = sourceImage.GetPixel(x, y);

                // Calculate depth value (e.g., using grayscale intensity)
                float depthValue = 0.299f * pixelColor.r + 0.587f * pixelColor.g + 0.114f * pixelColor.b;

                // Set the depth value in the depth map
                depthMap.SetPixel(x, y, new Color(depthValue, depthValue, depthValue));
            }
        }

        // Apply changes to the depth map
        depthMap.Apply();

        return depthMap;
    }
    IEnumerator GenerateImage(string prompt) 
    {
        print("send image request");
        string url = ApiEndpoint;

        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + apiKey);
        // JsonConvert.ToString quotes and escapes the prompt, so quotes or newlines in it still
        // give a valid JSON body.
        string requestBody = "{\"prompt\": " + JsonConvert.ToString(prompt) + ",\"size\": \"512x512\"}";
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(requestBody);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();
        
        if (request.result != UnityWebRequest.Result.Success)
        {
 			src.pitch = -1;
            src.PlayOneShot(generateClip);
            print("bad image");
            // Released here and in the download failure branch below.
            canGenerate = true;
            Debug.LogError(request.error);
            yield break;
        }

        // JsonUtility maps the reply onto the serializable response classes at the end of this
        // class, and only the first entry of data is used.
        var tmpAssetDataResponse = JsonUtility.FromJson<ImageGenerationResponse>(request.downloadHandler.text);
        string assetUrl = tmpAssetDataResponse.data[0].url;

        // A texture download handler is used so that GetContent returns a ready Texture2D.
        UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(assetUrl);
        yield return imageRequest.SendWebRequest();
        
        if (imageRequest.result != UnityWebRequest.Result.Success)
        {
            canGenerate = true;
            Debug.LogError(imageRequest.error);
            yield break;
        }
        

        // Get the downloaded image
        generatedImage = DownloadHandlerTexture.GetContent(imageRequest);
        ShowImage(generatedImage);
    }

    void ShowImage(Texture2D newImg){
        renderMat.SetTexture("_MainTex", newImg);

        imageObject.transform.localScale = Vector3.zero;
        imageObject.transform.DOScale(initScale, 0.5f);

        imageTimer = 0;

        // Forward again after a failure's backwards cue.
        src.pitch = 1;
        src.PlayOneShot(generateClip);

        print("image ready");
        canGenerate = true;
    }

    /// <summary>
    /// Sends generatedImage to the client library's variation call for one medium-sized image and
    /// shows each texture returned. It does not check or change canGenerate. It also leaves
    /// generatedImage as it is, so repeated calls vary the same source.
    /// </summary>
    public async void GenerateVariation() 
    {
        var api = new OpenAIClient(apiKey);
        var results = await api.ImagesEndPoint.CreateImageVariationAsync(generatedImage, 1, ImageSize.Medium);
        foreach (var (path, texture) in results)
        {
            ShowImage(texture);
        }
        
        
    }

    /// <summary>
    /// Makes the same variation call on the selfie camera's current texture. Storing the result in
    /// generatedImage makes a later GenerateVariation start from the selfie result.
    /// </summary>
    public async void GenerateSelfie() 
    {
        var api = new OpenAIClient(apiKey);

        var results = await api.ImagesEndPoint.CreateImageVariationAsync(selfieCamera.GetTexture(), 1, ImageSize.Medium);
        foreach (var (path, texture) in results)
        {            
            generatedImage = texture;
            ShowImage(texture);
        }    
    }
    
    
    /// <summary>
    /// Standalone coroutine for the variations endpoint that uses HttpClient and reports through
    /// callbacks instead of this component's fields. Each task is polled with WaitUntil, so the
    /// coroutine resumes on a later frame once the task has completed.
    /// </summary>
    public static IEnumerator GenerateImageCoroutine(string apiKey, Texture2D inputTexture, Action<Texture2D> onSuccess, Action<string> onFailure)
    {
        // The variations endpoint takes the image as a PNG file in a multipart form.
        var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent(inputTexture.EncodeToPNG()), "image", "image.png");

        using var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + apiKey);

        var httpResponseTask = httpClient.PostAsync(VariationsEndpoint, form);
        yield return new WaitUntil(() => httpResponseTask.IsCompleted);

        var httpResponse = httpResponseTask.Result;
        if (!httpResponse.IsSuccessStatusCode)
        {
            onFailure.Invoke($"Failed to generate image: {httpResponse.StatusCode} {httpResponse.Content.ReadAsStringAsync().Result}");
            yield break;
        }

        var tmpAssetDataResponse = JsonUtility.FromJson<ImageVariationApiResponse>(httpResponse.Content.ReadAsStringAsync().Result);
        // As in GenerateImage, only the first URL in data is downloaded.
        string assetUrl = tmpAssetDataResponse.data[0].url;

        var downloadTask = httpClient.GetByteArrayAsync(assetUrl);
        yield return new WaitUntil(() => downloadTask.IsCompleted);

        var imageBytes = downloadTask.Result;
        // LoadImage replaces the 1x1 size with the decoded image's dimensions.
        Texture2D outputTexture = new Texture2D(1, 1);
        outputTexture.LoadImage(imageBytes);

        onSuccess.Invoke(outputTexture);
    }

    /// <summary>
    /// JsonUtility needs these serializable classes, with public fields named like the JSON keys;
    /// it ignores every other key in the reply.
    /// </summary>
    [System.Serializable]
    class ImageVariationApiResponse
    {
        public ImageVariation[] data;
    }
    [System.Serializable]
    class ImageVariation
    {
        public string url;

    }

    [System.Serializable]
    class ImageGenerationResponse
    {
        public ImageGenerationData[] data;
    }

    [System.Serializable]
    class ImageGenerationData
    {
        public string url;
    }
}
