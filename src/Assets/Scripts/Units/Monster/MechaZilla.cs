/*
 * MechaZilla monster that takes all of its behaviour unchanged from BaseMonster.
 */
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class MechaZilla : BaseMonster
{ }
