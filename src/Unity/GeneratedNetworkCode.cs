using Assets.Scripts.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Networking.SyncLists;
using Assets.Scripts.Server;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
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

        public static void _WritePlayerScoreData_None(NetworkWriter writer, PlayerScoreData value)
        {
            writer.WritePackedUInt32((uint)value.UnitType);
            writer.WritePackedUInt32(value.Score);
            writer.Write(value.Name);
            writer.WritePackedUInt32(value.DeathAmount);
            writer.WritePackedUInt32((uint)value.KillAmount);
            writer.WritePackedUInt32((uint)value.AssistAmount);
        }

        public static PlayerScoreData _ReadPlayerScoreData_None(NetworkReader reader)
        {
            return new PlayerScoreData((UnitType)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadString(),
                reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }

        public static void _WriteArrayPlayerScoreData_None(NetworkWriter writer, PlayerScoreData[] value)
        {
            writer.WritePackedUInt32(value == null ? 0u : (uint)value.Length);
            for (int i = 0; value != null && i < value.Length; i++)
            {
                _WritePlayerScoreData_None(writer, value[i]);
            }
        }

        public static PlayerScoreData[] _ReadArrayPlayerScoreData_None(NetworkReader reader)
        {
            var value = new PlayerScoreData[reader.ReadPackedUInt32()];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = _ReadPlayerScoreData_None(reader);
            }
            return value;
        }

        public static void _WriteRoundOverData_None(NetworkWriter writer, RoundOverData value)
        {
            _WriteArrayPlayerScoreData_None(writer, value.TopMonstersData);
            writer.WritePackedUInt32(value.TopMonsterPlayerIds == null ? 0u : (uint)value.TopMonsterPlayerIds.Length);
            for (int i = 0; value.TopMonsterPlayerIds != null && i < value.TopMonsterPlayerIds.Length; i++)
            {
                writer.Write(value.TopMonsterPlayerIds[i]);
            }
            _WriteArrayPlayerScoreData_None(writer, value.TopArmyData);
            _WritePlayerScoreData_None(writer, value.LocalData);
            writer.Write(value.TimeToNextRound);
            writer.WritePackedUInt32((uint)value.LocalPlayerRankPosition);
            writer.Write(value.DidMonstersWin);
            _WriteReward_None(writer, value.GainedRewards ?? new Reward());
            writer.Write(value.DelayScoreScreen);
            writer.Write(value.DidMyTeamWin);
            writer.Write(value.TotalDamage);
            writer.Write(value.TotalDamageAbsorbed);
            writer.Write(value.TotalFreezeAndStunInSeconds);
            writer.Write(value.RelativeTime);
            writer.Write(value.AverageArmyClass);
            writer.Write(value.AverageMonsterClass);
            writer.Write(value.ActualRoundTime);
        }

        public static RoundOverData _ReadRoundOverData_None(NetworkReader reader)
        {
            var value = new RoundOverData { TopMonstersData = _ReadArrayPlayerScoreData_None(reader) };
            value.TopMonsterPlayerIds = new string[reader.ReadPackedUInt32()];
            for (int i = 0; i < value.TopMonsterPlayerIds.Length; i++)
            {
                value.TopMonsterPlayerIds[i] = reader.ReadString();
            }
            value.TopArmyData = _ReadArrayPlayerScoreData_None(reader);
            value.LocalData = _ReadPlayerScoreData_None(reader);
            value.TimeToNextRound = reader.ReadSingle();
            value.LocalPlayerRankPosition = (int)reader.ReadPackedUInt32();
            value.DidMonstersWin = reader.ReadBoolean();
            value.GainedRewards = _ReadReward_None(reader);
            value.DelayScoreScreen = reader.ReadSingle();
            value.DidMyTeamWin = reader.ReadBoolean();
            value.TotalDamage = reader.ReadInt32();
            value.TotalDamageAbsorbed = reader.ReadInt32();
            value.TotalFreezeAndStunInSeconds = reader.ReadInt32();
            value.RelativeTime = reader.ReadSingle();
            value.AverageArmyClass = reader.ReadInt32();
            value.AverageMonsterClass = reader.ReadInt32();
            value.ActualRoundTime = reader.ReadInt32();
            return value;
        }
    }
}
