// Stand-in for federation.Fed, the sign-in and remote-config service (not the service): settings come from Fed.json beside the binaries.
using System;
using System.IO;
using System.Text.Json;

namespace federation
{
    public class Fed
    {
        public bool isInitialized { get; private set; }

        public void Init(string clientId, Action onFail, Action onDone)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                if (onFail != null)
                {
                    onFail();
                }
                return;
            }
            isInitialized = true;
            if (onDone != null)
            {
                onDone();
            }
        }

        public string Eve_GetConfig(string key)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Fed.json");
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                JsonElement value;
                return doc.RootElement.TryGetProperty(key, out value) ? value.GetString() : null;
            }
        }
    }
}
