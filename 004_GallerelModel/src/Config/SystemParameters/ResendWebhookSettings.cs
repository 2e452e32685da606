using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Model.Config.SystemParameters;

/// <summary>
/// The system parameter ResendWebhookSettings: the webhooks events may be resent to, and the context
/// values taken along as headers (a context value named EndPointUri picks the webhook).
/// </summary>
public class ResendWebhookSettings
{
    public bool Enabled { get; set; }
    public bool EditableURI { get; set; }
    public List<ResubmitContextValuesForActiveMQ> ExtractContextValues { get; set; }
    public List<ResendWebhookSettings_WebHooks> Webhooks { get; set; } = new List<ResendWebhookSettings_WebHooks>();
}

public class ResendWebhookSettings_WebHooks
{
    public string DisplayName { get; set; }
    public string URI { get; set; }
    public bool Enabled { get; set; }
    public int Order { get; set; }
    public WebhookAuthentication Authentication { get; set; }
}

/// <summary>
/// Protected secrets are stored encrypted with the machine's data protection key, in base64.
/// </summary>
public class WebhookAuthentication
{
    public string Type { get; set; }
    public bool Enabled { get; set; }
    public bool Protected { get; set; }
}

public class ClientCredentialsAuth : WebhookAuthentication
{
    public string OpenIdEndpointConfiguration { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
}

public class BasicAuth : WebhookAuthentication
{
    public string Username { get; set; }
    public string Password { get; set; }
}

/// <summary>
/// Reads an authentication as the class its Type names: "client_credentials" or "basic".
/// </summary>
public class WebhookAuthenticationConverter : JsonConverter
{
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => objectType == typeof(WebhookAuthentication);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        JObject json = JObject.Load(reader);
        string type = (string)json["Type"];
        WebhookAuthentication authentication = string.Equals(type, "client_credentials", StringComparison.OrdinalIgnoreCase) ? new ClientCredentialsAuth()
            : string.Equals(type, "basic", StringComparison.OrdinalIgnoreCase) ? new BasicAuth()
            : new WebhookAuthentication();
        serializer.Populate(json.CreateReader(), authentication);
        return authentication;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
}
