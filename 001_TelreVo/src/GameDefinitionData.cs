/*
 * Holds one float setting per eGameDefId, read from CSV text. Initialize rebuilds Values from
 * scratch, so any id without a row reads as 0. Get indexes that array directly, and returns 0 for
 * ids at or past MAX instead of reading past the end.
 */
using TelreVo.Ninja.Game.Shared;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

[Serializable]
public class GameDefinitionData : ScriptableObject
{
    // For serialization
    public float[] Values;

    public GameDefinitionData(string csvContent)
    {
        Initialize(csvContent);
    }

    public float Get(eGameDefId id)
    {
        if ((int)id >= (int)eGameDefId.MAX) return 0.0f;

        return Values[(int)id];
    }

    public void Initialize(string csvContent)
    {
        CsvReader csv = new CsvReader(new StringReader(csvContent), true);
        int paramCount = (int)eGameDefId.MAX;
        Values = new float[paramCount];
        while (csv.ReadNextRecord())
        {
            try
            {
                // Column 0 must be an eGameDefId name and column 1 an invariant-culture float. A
                // row that fails to parse is logged by the catch below and only that row is
                // skipped. A later row with the same id overwrites an earlier one.
                int valueIdx = (int)Enum.Parse(typeof(TelreVo.Ninja.Game.Shared.eGameDefId), csv[0]);
                Values[valueIdx] = float.Parse(csv[1], CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                UniversalLogger.LogError(e.Message);
            }
        }
    }
};

/////////////////////////////////////////////////////////////////////////////////////////
