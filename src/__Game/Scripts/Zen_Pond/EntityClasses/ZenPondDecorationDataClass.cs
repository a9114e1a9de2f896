/*
 * Packs a decoration's type id, position, stacking index, scale and rotation into six 16-bit
 * fields, and converts lists of these records to and from a Base64 string of 12-byte records.
 * Scale and rotation are stored as fixed-point shorts, so the float properties return values
 * rounded to that precision.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;
#pragma warning disable 0665

public class ZenPondDecorationDataClass
{
    #region Static
    private const int DATA_SIZE_IN_BYTES = 12;
    public static List<ZenPondDecorationDataClass> MakeZenPondDecorationsFromServerData(int dataVersion, string base64encodedString)
    {
        List<ZenPondDecorationDataClass> newDecoList = new List<ZenPondDecorationDataClass>();
        // Returns an empty list when the version is not 1, the string is empty, or the decoded
        // length is not a multiple of 12. Otherwise, 36 bytes give three decorations, returned
        // sorted by z ascending.
        if (dataVersion == 1 && !string.IsNullOrEmpty(base64encodedString))
        {
            byte[] byteArray = Base64.decodeToByteArray(base64encodedString, true);
            if (byteArray.Length % DATA_SIZE_IN_BYTES == 0)
            {
                var numberOfDecorations = byteArray.Length / DATA_SIZE_IN_BYTES;

                for (var i = 0; i < numberOfDecorations; ++i)
                {
                    // The -1 tid is overwritten by ReadBytes.
                    ZenPondDecorationDataClass deco = new ZenPondDecorationDataClass(-1);
                    deco.ReadBytes(byteArray, i * DATA_SIZE_IN_BYTES);
                    newDecoList.Add(deco);
                }

                //sort by layer
                newDecoList.Sort((ZenPondDecorationDataClass a, ZenPondDecorationDataClass b) => { return a.z.CompareTo(b.z); });
            }
        }
        return newDecoList;
    }

    /// <summary>
    /// An empty list gives an empty string. Otherwise, records are written back to back in list
    /// order.
    /// </summary>
    public static string MakeServerDataFromZenPondDecorations(List<ZenPondDecorationDataClass> decorations)
    {
        var numberOfDecorations = decorations.Count;

        //If there are no decorations we should return an empty string
        if (numberOfDecorations == 0)
        {
            return string.Empty;
        }

        var decorationBytes = new byte[numberOfDecorations * DATA_SIZE_IN_BYTES];

        for (var i = 0; i < numberOfDecorations; ++i)
        {
            ZenPondDecorationDataClass deco = decorations[i];
            deco.WriteBytes(decorationBytes, i * DATA_SIZE_IN_BYTES);
        }

        return Base64.encodeByteArray(decorationBytes, true);
    }
    #endregion

    public short tid;
    private short _x;
    private short _y;
    private short _z;
    private short _s;
    private short _r;

    public ZenPondDecorationDataClass(int inTid = -1)
    {
        tid = (short)inTid;
    }

    /// <summary>
    /// Copies tid, position, scale and rotation; z is not copied and stays 0.
    /// </summary>
    public ZenPondDecorationDataClass(ZenPondDecorationDataClass inData)
    {
        tid = inData.tid;
        x = inData.x;
        y = inData.y;
        scale = inData.scale;
        rotationInDegrees = inData.rotationInDegrees;
    }

    /// <summary>
    /// Position is stored as a whole-number short, so assigning 10.7 stores 10.
    /// </summary>
    public float x
    {
        get
        {
            return _x;
        }
        set
        {
            _x = (short)value;
        }
    }
    public float y
    {
        get
        {
            return _y;
        }
        set
        {
            _y = (short)value;
        }
    }
    public int z
    {
        get
        {
            return _z;
        }
        set
        {
            _z = (short)value;
        }
    }
    /// <summary>
    /// A full circle maps to short.MaxValue. 90 stores 8191 and reads back as about 89.99 degrees.
    /// </summary>
    public float rotationInDegrees
    {
        get
        {
            return ((float)_r * 360f) / (float)short.MaxValue;
        }
        set
        {
            _r = (short)((value * (float)short.MaxValue) / 360f);
        }
    }
    /// <summary>
    /// Same stored value as rotationInDegrees, scaled to 2π instead of 360.
    /// </summary>
    public float rotationInRadians
    {
        get
        {
            return ((float)_r * Mathf.PI * 2f) / (float)short.MaxValue;
        }
        set
        {
            _r = (short)((value * (float)short.MaxValue) / (Mathf.PI * 2f));
        }
    }
    /// <summary>
    /// Fixed point: the value is 0.7 + 0.3 * _s / short.MaxValue, so a stored 0 reads 0.7 and
    /// short.MaxValue reads 1.0. For example, 0.85 stores 16383 and reads back as about 0.85.
    /// </summary>
    public float scale
    {
        get
        {
            return (((float)_s * 0.3f) / (float)short.MaxValue) + 0.7f;
        }
        set
        {
            _s = (short)(((value - 0.7f) * (float)short.MaxValue) / 0.3f);
        }
    }

    /// <summary>
    /// Each field is two bytes, high byte first. The int sum is cast to short, so bytes FF FE
    /// become -2.
    /// </summary>
    private void ReadBytes(byte[] inByteArray, int offset)
    {
        this.tid = (short)((inByteArray[0 + offset] << 8) + inByteArray[1 + offset]);
        this._x = (short)((inByteArray[2 + offset] << 8) + inByteArray[3 + offset]);
        this._y = (short)((inByteArray[4 + offset] << 8) + inByteArray[5 + offset]);
        this._z = (short)((inByteArray[6 + offset] << 8) + inByteArray[7 + offset]);
        this._s = (short)((inByteArray[8 + offset] << 8) + inByteArray[9 + offset]);
        this._r = (short)((inByteArray[10 + offset] << 8) + inByteArray[11 + offset]);
    }

    /// <summary>
    /// Inverse of ReadBytes: writes the high then the low byte of each field, in the order tid, x,
    /// y, z, scale, rotation.
    /// </summary>
    private void WriteBytes(byte[] inByteArray, int offset)
    {
        inByteArray[0 + offset] = (byte)(this.tid >> 8);
        inByteArray[1 + offset] = (byte)this.tid;
        inByteArray[2 + offset] = (byte)(this._x >> 8);
        inByteArray[3 + offset] = (byte)this._x;
        inByteArray[4 + offset] = (byte)(this._y >> 8);
        inByteArray[5 + offset] = (byte)this._y;
        inByteArray[6 + offset] = (byte)(this._z >> 8);
        inByteArray[7 + offset] = (byte)this._z;
        inByteArray[8 + offset] = (byte)(this._s >> 8);
        inByteArray[9 + offset] = (byte)this._s;
        inByteArray[10 + offset] = (byte)(this._r >> 8);
        inByteArray[11 + offset] = (byte)this._r;
    }
}
