// Plain stand-in for the Facebook SDK's result types and AccessToken (the Facebook service is not reachable here):
// every result is read from the JSON text it carries (ResultContainer), as the SDK's results are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface IPayResult : IResult { }

    public class ResultContainer
    {
        public ResultContainer(string result)
        {
            RawResult = result;
            ResultDictionary = MiniJSON.Json.Deserialize(result) as IDictionary<string, object> ?? new Dictionary<string, object>();
        }

        public string RawResult { get; }
        public IDictionary<string, object> ResultDictionary { get; }
    }

    public abstract class ResultBase : IResult
    {
        protected ResultBase(ResultContainer result)
        {
            RawResult = result.RawResult;
            ResultDictionary = result.ResultDictionary;
            Cancelled = ResultDictionary.TryGetValue("cancelled", out var c) && (c is bool b ? b : c?.ToString() == "1" || c?.ToString() == "true");
            if (ResultDictionary.TryGetValue("error", out var e))
                Error = e is IDictionary<string, object> ed && ed.TryGetValue("message", out var m) ? m?.ToString() : e?.ToString();
        }

        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string RawResult { get; }
        public bool Cancelled { get; }

        protected string Get(string key) => ResultDictionary.TryGetValue(key, out var v) ? v?.ToString() : null;
    }

    public class LoginResult : ResultBase, ILoginResult
    {
        public LoginResult(ResultContainer resultContainer) : base(resultContainer)
        {
            AccessToken = AccessToken.FromDictionary(ResultDictionary);
        }

        public AccessToken AccessToken { get; }
    }

    internal sealed class GraphResult : ResultBase, IGraphResult
    {
        public GraphResult(ResultContainer result) : base(result) { }
    }

    internal sealed class AppRequestResult : ResultBase, IAppRequestResult
    {
        public AppRequestResult(ResultContainer result) : base(result) { }
        public string RequestID => Get("request");
        public IEnumerable<string> To => Get("to")?.Split(',') ?? new string[0];
    }

    internal sealed class ShareResult : ResultBase, IShareResult
    {
        public ShareResult(ResultContainer result) : base(result) { }
        public string PostId => Get("postId") ?? Get("id");
    }

    internal sealed class PayResult : ResultBase, IPayResult
    {
        public PayResult(ResultContainer result) : base(result) { }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            if (string.IsNullOrEmpty(tokenString)) throw new ArgumentNullException(nameof(tokenString));
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = (permissions ?? Enumerable.Empty<string>()).ToList();
        }

        public static AccessToken CurrentAccessToken { get; set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }

        public string ToJson()
        {
            var dict = new Dictionary<string, object>
            {
                ["access_token"] = TokenString,
                ["user_id"] = UserId,
                ["expiration_timestamp"] = new DateTimeOffset(ExpirationTime.ToUniversalTime()).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture),
                ["permissions"] = string.Join(",", Permissions),
            };
            return MiniJSON.Json.Serialize(dict);
        }

        internal static AccessToken FromDictionary(IDictionary<string, object> d)
        {
            if (!d.TryGetValue("access_token", out var token) || string.IsNullOrEmpty(token as string)) return null;
            DateTime? Time(string key) => d.TryGetValue(key, out var v) && long.TryParse(v?.ToString(), out var s) ? DateTimeOffset.FromUnixTimeSeconds(s).UtcDateTime : (DateTime?)null;
            var permissions = d.TryGetValue("permissions", out var p) ? p?.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
            return new AccessToken((string)token, d.TryGetValue("user_id", out var u) ? u?.ToString() : null, Time("expiration_timestamp") ?? DateTime.MaxValue, permissions);
        }
    }
}
