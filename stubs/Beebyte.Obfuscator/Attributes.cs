// Stand-in for Beebyte Obfuscator's marker attributes (Beebyte.Obfuscator; the tool is not rebuilt): they only
// tell the obfuscator what to leave alone, so here they carry nothing.
using System;

namespace Beebyte.Obfuscator
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class SkipAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class NoNeedToSkipAttribute : Attribute { }
}
