using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public static class ChatGPTInterface
{
    private static readonly HttpClient client = new HttpClient();

    // Sends one user message to the chat completions API (OPENAI_BASE_URL, key in OPENAI_API_KEY) and returns the reply
    public static async Task<string> GetCompletion(string prompt)
    {
        try
        {
            // A trailing slash on the base URL is trimmed so that exactly one joins it to the
            // path.
            var baseUrl = Environment.GetEnvironmentVariable("OPENAI_BASE_URL") ?? "https://api.openai.com/v1";
            var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/chat/completions")
            {
                Content = JsonContent.Create(new { model = "gpt-3.5-turbo", messages = new[] { new { role = "user", content = prompt } } })
            };
            request.Headers.Add("Authorization", "Bearer " + Environment.GetEnvironmentVariable("OPENAI_API_KEY"));
            var response = await client.SendAsync(request);
            // A non-success status throws and is handled below like any other failure.
            response.EnsureSuccessStatusCode();
            var reply = await response.Content.ReadFromJsonAsync<JsonElement>();
            return reply.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString();
        }
        catch (Exception e)
        {
            // A failure is logged and its text returned: it must not leave the callers' async void methods
            Debug.LogError("ChatGPT call failed: " + e.Message);
            // Callers can't tell this text from a real reply.
            return e.Message;
        }
    }
}
