using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ArmyScoreFormula {

        public float DamageParam { get; set; }

        public float BuffedDamageParam { get; set; }

        public float AbsorbedDamageParam { get; set; }

        public float FreezeAmountParam { get; set; }

        public float MonsterStunTimeParam { get; set; }

        public float SupportTimeParam { get; set; }

        public float CapturePointContestParam { get; set; }
    }
}
