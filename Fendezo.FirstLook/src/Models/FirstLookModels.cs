/*
 * Defines the JSON shapes exchanged with the survey service, plus the client-side answer state.
 * Response classes map snake_case keys through JsonProperty. Enums marked with StringEnumConverter
 * read and write their EnumMember strings instead of numbers. Most nested objects and lists start
 * non-null, so an absent key leaves an empty object rather than null. The integer ids pass through
 * IntDefaultValueJsonConverter with 0 or -1 as its argument. FirstLookSurveyData bundles a survey,
 * its current page and string-keyed answers. FirstLookSurveyResultAnswer uses -1, empty text and
 * an empty list to mean unanswered.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Fendezo.FirstLook.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirstLookSurveyClientDistribution
    {
        [EnumMember(Value = "browser")] Browser,
        [EnumMember(Value = "native")] Native
    }

    public sealed class FirstLookSurveyCompletionMessage
    {
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("body")] public string Body { get; set; }
    }

    public sealed class FirstLookSurveyV2Settings
    {
        [JsonProperty("completion_message")] public FirstLookSurveyCompletionMessage CompletionMessage { get; set; }
        [JsonProperty("pages")] public List<FirstLookSurveyPage> Pages { get; set; } = new List<FirstLookSurveyPage>();
        [JsonProperty("distribution")] public FirstLookSurveyDistribution Distribution { get; set; } = new FirstLookSurveyDistribution();
    }

    public sealed class FirstLookSurveySettings
    {
        /// <summary>
        /// This key is SurveyV2 with that exact casing, unlike the snake_case keys elsewhere in
        /// these models.
        /// </summary>
        [JsonProperty("SurveyV2")] public FirstLookSurveyV2Settings SurveyV2 { get; set; } = new FirstLookSurveyV2Settings();
    }

    public sealed class FirstLookSurvey
    {
        /// <summary>
        /// Id and GameId pass 0 to the converter and, as plain ints, also start at 0 when the key
        /// is absent.
        /// </summary>
        [JsonProperty("id"), JsonConverter(typeof(IntDefaultValueJsonConverter), 0)] public int Id { get; set; }
        [JsonProperty("uuid")] public string Uuid { get; set; }
        [JsonProperty("game_id"), JsonConverter(typeof(IntDefaultValueJsonConverter), 0)] public int GameId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("settings")] public FirstLookSurveySettings Settings { get; set; } = new FirstLookSurveySettings();
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirstLookSurveyQuestionKind
    {
        [EnumMember(Value = "sentiment")] Sentiment,
        [EnumMember(Value = "yes_no")] YesNo,
        [EnumMember(Value = "textarea")] TextArea,
        [EnumMember(Value = "block")] Block,
        [EnumMember(Value = "single_select")] SingleSelect,
        [EnumMember(Value = "multi_select")] MultiSelect,
        [EnumMember(Value = "rating")] Rating,
        /// <summary>
        /// The wire string for Nps is n_p_s, so serializing this member writes that exact text.
        /// </summary>
        [EnumMember(Value = "n_p_s")] Nps,
        [EnumMember(Value = "image")] Image,
        [EnumMember(Value = "matrix")] Matrix,
        [EnumMember(Value = "image_choice")] ImageChoice,
        [EnumMember(Value = "video")] Video,
    }

    public sealed class FirstLookSurveyResponse
    {
        [JsonProperty("data")] public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class FirstLookSurveyPageResponse
    {
        [JsonProperty("completed")] public bool Completed { get; set; }
        [JsonProperty("survey")] public FirstLookSurvey Survey { get; set; } = new FirstLookSurvey();
        [JsonProperty("page")] public FirstLookSurveyPage Page { get; set; } = new FirstLookSurveyPage();
        /// <summary>
        /// PageIndex and ResponseId both start at -1 and pass -1 to the converter, so an absent key
        /// leaves -1, never a valid zero-based index.
        /// </summary>
        [JsonProperty("page_index"), JsonConverter(typeof(IntDefaultValueJsonConverter), -1)] public int PageIndex { get; set; } = -1;
        [JsonProperty("response_id"), JsonConverter(typeof(IntDefaultValueJsonConverter), -1)] public int ResponseId { get; set; } = -1;
        /// <summary>
        /// Earlier answers arrive as a flat string-to-string map, so every value is text regardless
        /// of question kind.
        /// </summary>
        [JsonProperty("previous_response")] public FirstLookSurveyResponse PreviousResponse { get; set; } = new FirstLookSurveyResponse();
    }

    public enum FirstLookAuthMethod
    {
        Anonymous,
        Steam,
        Platform,
        PlayStation,
        Xbox,
        Discord,
        Epic,
        Google
    }

    public enum FirstLookClientErrorCode
    {
        AttemptAnonymous,
    }

    public sealed class FirstLookSurveyResultAnswer
    {
        public string QuestionUuid { get; set; }
        /// <summary>
        /// -1 is the no-answer marker that IsEmpty checks, so a stored -1 reads as unanswered.
        /// </summary>
        public int AnswerInt { get; set; } = -1;
        public string AnswerText { get; set; }
        public List<string> AnswerArray { get; set; } = new List<string>();

        /// <summary>
        /// An answer is empty only when all three parts are unset, and a null AnswerArray counts as
        /// an empty one. For example, AnswerInt 3 with no text and no list is not empty.
        /// </summary>
        public bool IsEmpty() => AnswerInt == -1 && string.IsNullOrEmpty(AnswerText) && (AnswerArray == null || AnswerArray.Count == 0);

        /// <summary>
        /// The list is copied, so editing the clone's AnswerArray leaves the original unchanged,
        /// and a null list becomes a new empty list. The strings are immutable, so sharing them is
        /// harmless.
        /// </summary>
        public FirstLookSurveyResultAnswer Clone() => new FirstLookSurveyResultAnswer
        {
            QuestionUuid = QuestionUuid,
            AnswerInt = AnswerInt,
            AnswerText = AnswerText,
            AnswerArray = AnswerArray != null ? new List<string>(AnswerArray) : new List<string>()
        };
    }

    public sealed class FirstLookSurveyData
    {
        public FirstLookSurvey Survey { get; set; } = new FirstLookSurvey();
        public FirstLookSurveyPage SurveyPage { get; set; } = new FirstLookSurveyPage();
        public Dictionary<string, FirstLookSurveyResultAnswer> SurveyAnswers { get; set; } = new Dictionary<string, FirstLookSurveyResultAnswer>();
    }
}
