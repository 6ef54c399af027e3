// Stand-in for the game's renamed Json.NET copy: the CobraNewtonsoft.Json.Linq tokens, thin wrappers over a
// Newtonsoft.Json.Linq token. Walking the tree (indexer, First, children, JProperty.Name/Value) hands back wrappers
// of the matching kind; JsonConvert reads and writes these types through the wrapped token.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NL = Newtonsoft.Json.Linq;

namespace CobraNewtonsoft.Json.Linq
{
    public abstract class JToken : IEnumerable<JToken>
    {
        internal readonly NL.JToken Token;

        internal JToken(NL.JToken token)
        {
            Token = token;
        }

        internal static JToken Wrap(NL.JToken token)
        {
            switch (token)
            {
                case null: return null;
                case NL.JObject o: return new JObject(o);
                case NL.JArray a: return new JArray(a);
                case NL.JProperty p: return new JProperty(p);
                default: return new JValue(token);
            }
        }

        public virtual JToken this[object key]
        {
            get { return Wrap(Token[key]); }
        }

        public JToken First
        {
            get { return Wrap(Token.First); }
        }

        public IEnumerator<JToken> GetEnumerator()
        {
            return Token.Children().Select(Wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return Token.ToString();
        }

        public static explicit operator string(JToken value)
        {
            return value == null ? null : (string)value.Token;
        }
    }

    public abstract class JContainer : JToken
    {
        internal JContainer(NL.JContainer token) : base(token)
        {
        }
    }

    public class JObject : JContainer
    {
        internal JObject(NL.JObject token) : base(token)
        {
        }
    }

    public class JArray : JContainer
    {
        internal JArray(NL.JArray token) : base(token)
        {
        }
    }

    public class JProperty : JContainer
    {
        internal JProperty(NL.JProperty token) : base(token)
        {
        }

        public string Name
        {
            get { return ((NL.JProperty)Token).Name; }
        }

        public JToken Value
        {
            get { return Wrap(((NL.JProperty)Token).Value); }
        }
    }

    public class JValue : JToken
    {
        internal JValue(NL.JToken token) : base(token)
        {
        }
    }
}
