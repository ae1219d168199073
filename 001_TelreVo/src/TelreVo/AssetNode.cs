/*
 * Builds a tree of named asset nodes. Each node holds its children in a list and finds descendants
 * by paths split on '/' or '\'.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// An AssetNode is a node of a directory tree hierarchy of assets
	/// </summary>
	public class AssetNode 
	{
		public enum FileType
		{
			Unknown,
			Root,
			Category,
			Directory,
			Building,
			Characters,
		}
		
		public string name = string.Empty;
		public string subType = string.Empty;
		public FileType fileType;
		public bool isExport;
		public string filePath = string.Empty;
		public List<AssetNode> child = new List<AssetNode>();
		public string buildingName;
		public int buildLevel;

		public AssetNode()
		{
			fileType = FileType.Unknown;	
		}
		
		public bool isDir()
		{
			return fileType == FileType.Directory;
		}
		
		/// <summary>
		/// If getChild already finds the name, the existing node is returned, so repeated calls add
		/// no duplicates. A missing name containing a separator is added as one child under that
		/// full name.
		/// </summary>
		public AssetNode createChild(string name, FileType filetype)
		{
			AssetNode rValue = getChild(name);
			
			if (rValue != null) return rValue;
			
			rValue = new AssetNode();
			rValue.fileType = filetype;
			rValue.name = name;
			
			child.Add(rValue);
			
			return rValue;
		}
		
		public AssetNode getChild(string path)
		{
			string[] lstSplit = path.Split(new char[] { '/', '\\' });
			if (lstSplit.Length == 0)
				return null;
		
			foreach (AssetNode tChild in child)
			{
				if (tChild.name.CompareTo(lstSplit[0]) != 0)
					continue;
				
				if (lstSplit.Length == 1)
					return tChild;
				
				// Drops the first segment and its separator and recurses, so "units/tank" searches
				// "units" for "tank". Only the first matching child is searched.
				return tChild.getChild(path.Substring(lstSplit[0].Length + 1));
			}
			
			return null;
		}
	}
}
