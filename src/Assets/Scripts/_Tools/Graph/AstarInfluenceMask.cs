/*
 * Stores a sparse grid of float values with a pending write side and a published read side. Writes
 * mark a bit and record the tile index the first time; indexer reads see only the read side and
 * return 0 for untouched tiles. Flush swaps the sides and empties the new write side. CopyMask and
 * CombineMasks build merged masks for AstarInfluenceMap, each ending with a Flush.
 */
using System.Collections;
using Assets.Scripts.Data;

public class AstarInfluenceMask
{
    private readonly int _width;
    private readonly int _depth;
    private float _gridValue;

    private BitArray _writeRelevanceMask;
    private BitArray _readRelevanceMask;

    public AstarInfluenceMask(int width, int depth)
    {
        LastRefresh = 0;
        _width = width;
        _depth = depth;

        var length = width * depth;
        _writeRelevanceMask = new BitArray(length);
        _readRelevanceMask = new BitArray(length);
        _values = new PrimitiveDoubleBuffer<float>(length);
        _valueIndexes = new int[length];
    }

    public float LastRefresh { get; set; }

    public int Width
    {
        get { return _width; }
    }

    public int Depth
    {
        get { return _depth; }
    }

    private readonly PrimitiveDoubleBuffer<float> _values;
    private readonly int[] _valueIndexes;
    private int _valueIndexesLengthRead;
    private int _valueIndexesLengthWrite;

    public int[] ValueIndexes
    {
        get { return _valueIndexes; }
    }

    public int ValueIndexesLength
    {
        get { return _valueIndexesLengthRead; }
    }

    /// <summary>
    /// Zero values are ignored. Tile x=2, y=1 on width 10 is index 12. Writing 3 then 2 keeps 2;
    /// with min false it keeps 3.
    /// </summary>
    public void CombineTileValue(int x, int y, float value, bool min = true)
    {
        if (value == 0)
        {
            return;
        }
        var index = x + y * _width;

        if (!_writeRelevanceMask[index])
        {
            this[index] = value;
        }
        else
        {
            if (min && _values.GetWriteValue(index) > value)
            {
                this[index] = value;
            }
            else if (!min && _values.GetWriteValue(index) < value)
            {
                this[index] = value;
            }
        }
    }

    /// <summary>
    /// Adds to the pending value; a tile not yet written this round starts from 0.
    /// </summary>
    public void AddValueToTileValue(int x, int y, float value)
    {
        var index = x + y * _width;
        this[index] = (ContainsIndex(index, false) ? _values.GetWriteValue(index) : 0) + value;
    }

    public float CheapGet(int tileIndex, bool isRead = true)
    {
        return !isRead ? _values.GetWriteValue(tileIndex) : _values[tileIndex];
    }

    public float this[int tileIndex]
    {
        get
        {
            return !ContainsIndex(tileIndex) ? 0 : CheapGet(tileIndex);
        }
        // Only the first write of a round appends the index, so ValueIndexes holds no duplicates
        // per round.
        set
        {
            if (!ContainsIndex(tileIndex, false))
            {
                _valueIndexes[_valueIndexesLengthWrite] = tileIndex;
                _valueIndexesLengthWrite++;
                _writeRelevanceMask[tileIndex] = true;
            }
            _values[tileIndex] = value;
        }
    }

    public bool ContainsIndex(int index, bool isRead = true)
    {
        return !isRead ? _writeRelevanceMask[index] : _readRelevanceMask[index];
    }

    /// <summary>
    /// After this, the values written since the last Flush become readable and the old read-side
    /// bits become the cleared write side.
    /// </summary>
    public void Flush()
    {
        _values.SwapBuffers();
        _valueIndexesLengthRead = _valueIndexesLengthWrite;
        _valueIndexesLengthWrite = 0;
        var temp = _readRelevanceMask;
        _readRelevanceMask = _writeRelevanceMask;
        _writeRelevanceMask = temp;
        _writeRelevanceMask.SetAll(false);
    }

    /// <summary>
    /// Values stay in the buffer but become unreachable, because reads are gated by the cleared
    /// bits.
    /// </summary>
    public void Clear()
    {
        _valueIndexesLengthRead = 0;
        _valueIndexesLengthWrite = 0;
        _readRelevanceMask.SetAll(false);
        _writeRelevanceMask.SetAll(false);
    }

    /// <summary>
    /// Bits are set before values are copied so the indexer setter does not append each index a
    /// second time. A value of 0.8 with Multiplier 0.5 becomes 0.4.
    /// </summary>
    public static void CopyMask(AstarInfluenceMask copy, InfluenceMapApplication mask)
    {
        copy.Flush();
        var maskToCopy = mask.Mask;
        copy._valueIndexesLengthWrite = maskToCopy._valueIndexesLengthRead;
        var length = maskToCopy._readRelevanceMask.Length;
        copy._writeRelevanceMask.SetAll(false);
        for (var i = 0; i < length; i++)
        {
            bool value = maskToCopy._readRelevanceMask[i];
            if (!value)
            {
                continue;
            }
            copy._writeRelevanceMask[i] = true;
        }
        for (var i = 0; i < maskToCopy._valueIndexesLengthRead; i++)
        {
            var index = maskToCopy._valueIndexes[i];
            copy._valueIndexes[i] = index;
            copy[index] = maskToCopy[index] * mask.Multiplier;
        }
        copy.Flush();
    }

    /// <summary>
    /// Loops over the mask with fewer entries. A tile is kept only where both masks hold a nonzero
    /// value, and it takes the smaller scaled value: 0.5 against 2×0.3 keeps 0.5. Tiles in only one
    /// mask are dropped once the Flush publishes the fresh write side.
    /// </summary>
    public static void CombineMasks(AstarInfluenceMask first, InfluenceMapApplication second)
    {
        var maskToCombine = second.Mask;
        AstarInfluenceMask smaller;
        AstarInfluenceMask bigger;
        float currentMultiplier;
        float biggerMultiplier;
        if (first.ValueIndexesLength < maskToCombine.ValueIndexesLength)
        {
            smaller = first;
            currentMultiplier = 1;
            bigger = maskToCombine;
            biggerMultiplier = second.Multiplier;
        }
        else
        {
            smaller = maskToCombine;
            currentMultiplier = second.Multiplier;
            bigger = first;
            biggerMultiplier = 1;
        }
        var smallerValueIndexes = smaller.ValueIndexes;
        var smallerValueIndexesLength = smaller.ValueIndexesLength;
        for (var iterator = 0; iterator < smallerValueIndexesLength; iterator++)
        {
            var index = smallerValueIndexes[iterator];
            if (bigger[index] == 0)
            {
                continue;
            }
            var currentValue = smaller[index] * currentMultiplier;
            var biggerValue = bigger[index] * biggerMultiplier;
            first[index] = biggerValue < currentValue ? biggerValue : currentValue;
        }

        first.Flush();
    }
}
