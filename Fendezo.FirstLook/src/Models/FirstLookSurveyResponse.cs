/*
 * Survey data model deserialized with Newtonsoft. Questions belong to pages and carry options,
 * conditions and a config. Only the config uses a custom converter, which reads each field
 * leniently: it accepts numeric strings, integers as booleans and floats as integers, and falls
 * back to a default instead of failing when a value is missing or unusable.
 * IntDefaultValueJsonConverter parses a single int just as tolerantly and returns the default it
 * was built with. The distribution types record whether responses are allowed and whether the
 * client platform is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fendezo.FirstLook.Models
{
    public sealed class FirstLookSurveyQuestionOption
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public sealed class FirstLookSurveyQuestionCondition
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// This type is read and written only through FirstLookSurveyQuestionConfigJsonConverter, so
    /// these property names do not appear in JSON; the converter maps each of them to a snake_case
    /// key.
    /// </summary>
    [JsonConverter(typeof(FirstLookSurveyQuestionConfigJsonConverter))]
    public sealed class FirstLookSurveyQuestionConfig
    {
        /// <summary>
        /// -1 is the default for both Scale and MaxSelections, here and in the converter, and is
        /// used whenever the key is absent or unreadable.
        /// </summary>
        public int Scale { get; set; } = -1;
        public bool Required { get; set; }
        public bool Multiple { get; set; }
        public bool Other { get; set; }
        public int MaxSelections { get; set; } = -1;
        public bool MultipleLines { get; set; }
        public bool UseEmojis { get; set; }
        public bool ShowLabels { get; set; }
        public string Icon { get; set; }
    }

    internal sealed class IntDefaultValueJsonConverter : JsonConverter<int>
    {
        private readonly int _defaultValue;

        public IntDefaultValueJsonConverter(int defaultValue)
        {
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// A null token yields the default. An integer converts directly and throws
        /// OverflowException outside int range. A float rounds to nearest with ties to even, so 2.5
        /// gives 2 and 3.7 gives 4. A string parses with invariant culture, so "42" gives 42 but
        /// "4.2" gives the default. Any other token gives the default.
        /// </summary>
        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return _defaultValue;

            if (reader.TokenType == JsonToken.Integer)
                return Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);

            if (reader.TokenType == JsonToken.Float)
                return Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);

            if (reader.TokenType == JsonToken.String && int.TryParse(reader.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue))
                return parsedValue;

            return _defaultValue;
        }

        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }

    public sealed class FirstLookSurveyQuestionConfigJsonConverter : JsonConverter<FirstLookSurveyQuestionConfig>
    {
        public override FirstLookSurveyQuestionConfig ReadJson(
            JsonReader reader,
            Type objectType,
            FirstLookSurveyQuestionConfig existingValue,
            bool hasExistingValue,
            JsonSerializer serializer)
        {
            // The converter fills an instance the serializer already holds when one is supplied,
            // otherwise a fresh one. Either way, every property is overwritten below, so keys
            // missing from the JSON reset to their defaults instead of keeping earlier values.
            var config = hasExistingValue && existingValue != null ? existingValue : new FirstLookSurveyQuestionConfig();

            // A JSON null leaves the instance untouched, so a fresh instance keeps Scale and
            // MaxSelections at -1.
            if (reader.TokenType == JsonToken.Null)
                return config;

            // Loading the whole token moves the reader past the entire config value before any
            // field is read.
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return config;

            // Arrays and primitives are rejected; for example, "config": [] throws
            // JsonSerializationException and fails the enclosing deserialization.
            if (!(token is JObject jsonObject))
                throw new JsonSerializationException($"Expected survey question config object but found token type '{token.Type}'.");

            config.Scale = ReadInt(jsonObject, "scale", -1);
            config.Required = ReadBool(jsonObject, "required", false);
            config.Multiple = ReadBool(jsonObject, "multiple", false);
            config.Other = ReadBool(jsonObject, "other", false);
            config.MaxSelections = ReadInt(jsonObject, "max_selections", -1);
            config.MultipleLines = ReadBool(jsonObject, "multiple_lines", false);
            config.UseEmojis = ReadBool(jsonObject, "use_emojis", false);
            config.ShowLabels = ReadBool(jsonObject, "show_labels", false);
            config.Icon = ReadString(jsonObject, "icon");

            return config;
        }

        /// <summary>
        /// It uses the same keys and defaults as ReadJson, so a config written here reads back with
        /// the same values; a null config writes an object of defaults with icon set to null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, FirstLookSurveyQuestionConfig value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("scale");
            writer.WriteValue(value?.Scale ?? -1);
            writer.WritePropertyName("required");
            writer.WriteValue(value?.Required ?? false);
            writer.WritePropertyName("multiple");
            writer.WriteValue(value?.Multiple ?? false);
            writer.WritePropertyName("other");
            writer.WriteValue(value?.Other ?? false);
            writer.WritePropertyName("max_selections");
            writer.WriteValue(value?.MaxSelections ?? -1);
            writer.WritePropertyName("multiple_lines");
            writer.WriteValue(value?.MultipleLines ?? false);
            writer.WritePropertyName("use_emojis");
            writer.WriteValue(value?.UseEmojis ?? false);
            writer.WritePropertyName("show_labels");
            writer.WriteValue(value?.ShowLabels ?? false);
            writer.WritePropertyName("icon");
            writer.WriteValue(value?.Icon);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Keys match ordinally, so "Scale" does not find "scale". Integers convert directly, and
        /// floats round to nearest with ties to even, so 1.5 gives 2. Numeric strings parse with
        /// invariant culture, and anything else, booleans included, returns the fallback.
        /// Out-of-range numbers throw.
        /// </summary>
        private static int ReadInt(JObject jsonObject, string propertyName, int fallback)
        {
            if (!jsonObject.TryGetValue(propertyName, StringComparison.Ordinal, out var tokenValue))
                return fallback;

            if (tokenValue.Type == JTokenType.Null || tokenValue.Type == JTokenType.Undefined)
                return fallback;

            if (tokenValue.Type == JTokenType.Integer)
                return tokenValue.Value<int>();

            if (tokenValue.Type == JTokenType.Float)
                return Convert.ToInt32(tokenValue.Value<double>());

            if (tokenValue.Type == JTokenType.String && int.TryParse(tokenValue.Value<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue))
                return parsedValue;

            return fallback;
        }

        /// <summary>
        /// Accepts JSON booleans, integers (any nonzero value is true, so 2 gives true and 0 false)
        /// and strings that bool.TryParse understands, such as "True". Strings like "1" or "yes"
        /// and float tokens return the fallback.
        /// </summary>
        private static bool ReadBool(JObject jsonObject, string propertyName, bool fallback)
        {
            if (!jsonObject.TryGetValue(propertyName, StringComparison.Ordinal, out var tokenValue))
                return fallback;

            if (tokenValue.Type == JTokenType.Null || tokenValue.Type == JTokenType.Undefined)
                return fallback;

            if (tokenValue.Type == JTokenType.Boolean)
                return tokenValue.Value<bool>();

            if (tokenValue.Type == JTokenType.Integer)
                return tokenValue.Value<int>() != 0;

            if (tokenValue.Type == JTokenType.String && bool.TryParse(tokenValue.Value<string>(), out var parsedValue))
                return parsedValue;

            return fallback;
        }

        /// <summary>
        /// Non-string values come back as compact JSON text rather than null, so 5 gives "5" and
        /// {"a": 1} gives {"a":1}.
        /// </summary>
        private static string ReadString(JObject jsonObject, string propertyName)
        {
            if (!jsonObject.TryGetValue(propertyName, StringComparison.Ordinal, out var tokenValue))
                return null;

            if (tokenValue.Type == JTokenType.Null || tokenValue.Type == JTokenType.Undefined)
                return null;

            return tokenValue.Type == JTokenType.String ? tokenValue.Value<string>() : tokenValue.ToString(Formatting.None);
        }
    }

    public sealed class FirstLookSurveyQuestion
    {
        /// <summary>
        /// A question without a kind key stays YesNo.
        /// </summary>
        [JsonProperty("kind")]
        public FirstLookSurveyQuestionKind Kind { get; set; } = FirstLookSurveyQuestionKind.YesNo;
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        [JsonProperty("group_uuid")]
        public string GroupUuid { get; set; }
        [JsonProperty("options")]
        public List<FirstLookSurveyQuestionOption> Options { get; set; } = new List<FirstLookSurveyQuestionOption>();
        [JsonProperty("conditions")]
        public List<FirstLookSurveyQuestionCondition> Conditions { get; set; } = new List<FirstLookSurveyQuestionCondition>();
        /// <summary>
        /// It starts non-null, and the config converter returns an instance rather than null for a
        /// JSON null.
        /// </summary>
        [JsonProperty("config")]
        public FirstLookSurveyQuestionConfig Config { get; set; } = new FirstLookSurveyQuestionConfig();
    }

    public sealed class FirstLookSurveyPage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("questions")]
        public List<FirstLookSurveyQuestion> Questions { get; set; } = new List<FirstLookSurveyQuestion>();
    }

    public sealed class FirstLookSurveyClientConfig
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("distribution")]
        public FirstLookSurveyClientDistribution Distribution { get; set; }
    }

    public sealed class FirstLookSurveyPlatformConfigs
    {
        [JsonProperty("client")]
        public FirstLookSurveyClientConfig Client { get; set; } = new FirstLookSurveyClientConfig();
    }

    public sealed class FirstLookSurveyDistribution
    {
        /// <summary>
        /// Responses are allowed unless the JSON sets this key to false.
        /// </summary>
        [JsonProperty("allow_responses")]
        public bool AllowResponses { get; set; } = true;

        [JsonProperty("platforms")]
        public FirstLookSurveyPlatformConfigs Platforms { get; set; } = new FirstLookSurveyPlatformConfigs();
    }
}
