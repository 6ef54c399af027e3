using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class MonsterScoreFormula {

        public float BuildingsDestroyedParam { get; set; }

        public float UnitsDestroyedParam { get; set; }

        public float CapturePointCaptureParam { get; set; }

        public float DistanceTraveledParam { get; set; }
    }
}
