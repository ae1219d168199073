/*
 * Loads from a CSV table how many of each building asset are available from a required level
 * onward, and answers how many are allowed at a given level. The constructor locates three columns
 * by header text and stops with an empty list if one is missing. It skips rows whose asset id
 * doesn't resolve. GetNumAvailable then picks, among one asset's rows, the row with the highest
 * required level that does not exceed the given level.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LumenWorks.Framework.IO.Csv;
using JsonFx.Json;

namespace TelreVo.Ninja.Game.Shared
{
    public class BuildingTreeData
    {
        public List<BuildingTree> data = new List<BuildingTree>();
		
        public BuildingTreeData(string csvContent)
        {
            var csv = new CsvReader(new StringReader(csvContent), true);
			int fieldCount = csv.FieldCount;
			string[] headers = csv.GetFieldHeaders();
			
			int idxId = -1;	
			int idxReqLv = -1;	
			int idxNumAvailable = -1;
			for (int i = 0; i < fieldCount; ++ i)
			{
				switch (headers[i])
				{
				case "Belong Build Base ID": idxId = i; break;
				case "Req Tree Life Lv": idxReqLv = i; break;
				case "Num Available": idxNumAvailable = i; break;
				}
			}
			
			if (idxId < 0)          { LogError("BuildingTreeData: Cannot found csv idx idxId");         return; }
			if (idxReqLv < 0)       { LogError("BuildingTreeData: Cannot found csv idx idxReqLv");      return; }
			if (idxNumAvailable < 0){ LogError("BuildingTreeData: Cannot found csv idx idxNumAvailable");return; }
		
			while (csv.ReadNextRecord())
			{
				BuildingTree d = new BuildingTree();
				bool operationOK;
				
				operationOK = DrUtils.GetEnum<eEntityAssetId>(out d.AssetId, csv[idxId]);
				if (!operationOK){ LogError( "BuildingTreeData: Unsupported eEntityAssetId! " + csv[idxId] ); continue; }
				
				// A non-numeric level or count throws from Int32.Parse, and nothing here catches
				// it.
				d.ReqLv = Int32.Parse(csv[idxReqLv]);
				d.NumAvailable = Int32.Parse(csv[idxNumAvailable]);
				
                this.data.Add(d);
			}
		}  

		public int GetNumAvailable(int treeOfLifeLevel, string assetId)
		{
			eEntityAssetId id;
			bool success = DrUtils.GetEnum<eEntityAssetId>(out id, assetId);
			if (!success)
			{
				// -1 marks an unknown asset name, kept apart from 0, which means a known asset
				// with nothing available at this level.
				return -1;
			}
			return GetNumAvailable(treeOfLifeLevel, id);
		}

		/// <summary>
		/// Example: rows with ReqLv 1, 3 and 5 give 1, 2 and 3. Level 4 skips the ReqLv 5 row and
		/// picks ReqLv 3, returning 2, while level 0 matches no row and returns 0. With two rows of
		/// equal ReqLv the earlier one is kept, since only a strictly greater ReqLv replaces it.
		/// </summary>
		public int GetNumAvailable(int treeOfLifeLevel, eEntityAssetId assetId)
		{
            var list = data.FindAll(e => e.AssetId == assetId);
            BuildingTree tree = null;
            foreach (var e in list)
            {
                if (treeOfLifeLevel < e.ReqLv)
                {
                    continue;
                }

                if (tree == null)
                {
                    tree = e;   
                }
                else if (e.ReqLv > tree.ReqLv)
                {
                    tree = e;
                }
            }
            return tree != null ? tree.NumAvailable : 0;
        }
        
        private void LogError(string msg)
        {
            UniversalLogger.LogError(  msg );
        }

        public class BuildingTree
        {
            public eEntityAssetId AssetId;
            public int ReqLv;
            public int NumAvailable;
        }
    }
}
