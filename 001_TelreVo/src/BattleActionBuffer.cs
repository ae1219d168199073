/*
 * Records battle input actions into a ReplayStream as frame-stamped records and reads them back
 * frame by frame during replay. Each record starts with an Int32 frame number. When its action
 * type differs from the previous record's, the marker value and a type byte follow. Then comes the
 * payload: two Int16 for a deploy, two bytes for a select. ActiveAction holds the last type seen,
 * so a run of records of one type carries a single marker. Readers call GetNextAction for a frame
 * and then the matching Read method, which consumes the payload and pre-reads the next frame
 * number.
 */
using System;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class BattleActionBuffer
{
    const uint ACTION_TYPE_MARKER = 251707119u;

    public BattleActionBuffer(byte[] actionBuffer)
    {
        ActiveAction = BattleActionType.None;
        NextActionFrame = -1;
        if (null == actionBuffer)
        {
            Stream = new ReplayStream(128 * 1024);
        }
        else
        {
            Stream = new ReplayStream(actionBuffer, true);
            // Every existing byte is readable here, and this call primes NextActionFrame with the
            // first record's frame number.
            EndRead();
        }
    }

    public void ResetStream()
    {
        Stream.Reset();
        EndRead();
    }

    public byte[] GetBuffer()
    {
        return Stream.ToArray();
    }

    public BattleActionType GetNextAction(int frameCounter)
    {
        if (!IsNextFrame(frameCounter))
        {
            return BattleActionType.None;
        }

        if (Stream.ReadBytesAvailable <= 0)
        {
            return BattleActionType.None;
        }

        if (CheckNewMarker())
        {
            ActiveAction = (BattleActionType)Stream.ReadByte();
        }

        return ActiveAction;
    }

    public void WriteDeploy(Vector3 pos, int frameCounter)
    {
        SetActionType(BattleActionType.Deploy, frameCounter);
        // Coordinates lose their fractional part: x = 12.7 is stored as 12. The y value is not
        // written.
        Stream.WriteInt16((Int16)pos.x);
        Stream.WriteInt16((Int16)pos.z);
    }

    public void WriteSelect(eItemTypeId typeId, int enumIndex, int frameCounter)
    {
        SetActionType(BattleActionType.SelectUnit, frameCounter);
        Stream.WriteByte((byte)typeId);
        Stream.WriteByte((byte)enumIndex);
    }

    public void ReadDeploy(out Vector3 pos)
    {
        pos.x = Stream.ReadInt16();
        pos.y = 0;
        pos.z = Stream.ReadInt16();
        EndRead();
    }

    public void ReadSelect(out eItemTypeId typeId, out int enumIndex)
    {
        typeId = (eItemTypeId) Stream.ReadByte();
        enumIndex = Stream.ReadByte();
        EndRead();
    }

    void SetActionType(BattleActionType type, int frameCounter)
    {
        Stream.WriteInt32(frameCounter);

        if (ActiveAction == type)
        {
            return;
        }

        ActiveAction = type;
        Stream.WriteUInt(ACTION_TYPE_MARKER);
        Stream.WriteByte((byte)ActiveAction);
    }

    bool CheckNewMarker()
    {
        if (Stream.ReadBytesAvailable < 4)
        {
            return false;
        }

        // Without a marker nothing is consumed, and the previous ActiveAction applies to this
        // record.
        bool found = Stream.PeekUint() == ACTION_TYPE_MARKER;
        if (found)
        {
            Stream.ReadUInt();
        }
        return found;
    }

    bool IsNextFrame(int currentFrame)
    {
        // Once a Read method has pre-read the next frame, this advance is skipped. For example,
        // with NextActionFrame at 10, calls for frames 8 and 9 return false and the call for frame
        // 10 returns true.
        if (currentFrame > NextActionFrame)
        {
            if (Stream.ReadBytesAvailable >= 4)
            {
                NextActionFrame = Stream.ReadInt32();
            }
        }
        return currentFrame == NextActionFrame;
    }

    void EndRead()
    {
        if (Stream.ReadBytesAvailable >= 4)
        {
            NextActionFrame = Stream.ReadInt32();
        }
    }

    public ReplayStream Stream { get; set; }
    
    BattleActionType ActiveAction { get; set; }
    int NextActionFrame { get; set; }
}
