using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Networking.SyncLists;
using Assets.Scripts.Server;
using Assets.Scripts.Types;
using Assets.Scripts.Units.State;
using UnityEngine.Networking;

namespace Unity
{
    // The UNet weaver's serializers for the types that the game's commands, RPCs and SyncVars carry:
    // each writes the public fields in declaration order and reads them back in the same order.
    public static class GeneratedNetworkCode
    {
        public static void _WriteReward_None(NetworkWriter writer, Reward value)
        {
            writer.Write(value.HardCurrency);
            writer.Write(value.SoftCurrency);
        }

        public static Reward _ReadReward_None(NetworkReader reader)
        {
            return new Reward
            {
                HardCurrency = reader.ReadSingle(),
                SoftCurrency = reader.ReadSingle()
            };
        }

        public static void _WriteRoundOverPlayerResult_None(NetworkWriter writer, RoundOverPlayerResult value)
        {
            writer.Write(value.Id);
            writer.WritePackedUInt32((uint)value.RankPoints);
            writer.WritePackedUInt32((uint)value.TotalRankPoints);
            writer.WritePackedUInt32((uint)value.MaxRankPoints);
            writer.WritePackedUInt32((uint)value.Arena);
            writer.WritePackedUInt32((uint)value.Cash);
            writer.WritePackedUInt32((uint)value.Gems);
            writer.WritePackedUInt32((uint)value.StarPoints);
            writer.WritePackedUInt32((uint)value.CrownPoints);
            writer.WritePackedUInt32((uint)value.ChestType);
            writer.Write(value.ReceivedCrownChest);
            writer.Write(value.ReceivedMonsterChest);
        }

        public static RoundOverPlayerResult _ReadRoundOverPlayerResult_None(NetworkReader reader)
        {
            return new RoundOverPlayerResult
            {
                Id = reader.ReadString(),
                RankPoints = (int)reader.ReadPackedUInt32(),
                TotalRankPoints = (int)reader.ReadPackedUInt32(),
                MaxRankPoints = (int)reader.ReadPackedUInt32(),
                Arena = (int)reader.ReadPackedUInt32(),
                Cash = (int)reader.ReadPackedUInt32(),
                Gems = (int)reader.ReadPackedUInt32(),
                StarPoints = (int)reader.ReadPackedUInt32(),
                CrownPoints = (int)reader.ReadPackedUInt32(),
                ChestType = (ChestType)reader.ReadPackedUInt32(),
                ReceivedCrownChest = reader.ReadBoolean(),
                ReceivedMonsterChest = reader.ReadBoolean()
            };
        }

        public static void _WriteUnitState_None(NetworkWriter writer, UnitState value)
        {
            writer.WritePackedUInt32((uint)value.Type);
            writer.WritePackedUInt32((uint)value.AffectingAbility);
            writer.WritePackedUInt32(value.AffectingUnitId);
        }

        public static UnitState _ReadUnitState_None(NetworkReader reader)
        {
            UnitStateType type = (UnitStateType)reader.ReadPackedUInt32();
            AbilityType affectingAbility = (AbilityType)reader.ReadPackedUInt32();
            uint affectingUnitId = reader.ReadPackedUInt32();
            return new UnitState(type, affectingAbility, affectingUnitId);
        }

        public static void _WriteStructAbilityMetaDataSyncList_None(NetworkWriter writer, AbilityMetaDataSyncList value)
        {
            writer.WritePackedUInt32((uint)value.Count);
            for (int i = 0; i < value.Count; i++)
            {
                value.SerializeItem(writer, value.GetItem(i));
            }
        }

        public static void _ReadStructAbilityMetaDataSyncList_None(NetworkReader reader, AbilityMetaDataSyncList syncList)
        {
            int count = (int)reader.ReadPackedUInt32();
            syncList.Clear();
            for (int i = 0; i < count; i++)
            {
                syncList.Add(syncList.DeserializeItem(reader));
            }
        }
    }
}
