/*
 * Builds the shop catalog from a CSV by locating each column by header name, then files each row's
 * item into one of seven lists by shop category. Every required header must be present. If one is
 * missing, the constructor logs it and returns with all lists empty. Rows with an unknown category
 * or shop id are logged and skipped, while an unknown name, item type or pay type is logged but
 * the item is still added. Lookups scan the category lists in index order and return the first
 * match.
 */
using JsonFx;
using JsonFx.Json;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
	public class ShopData
	{
		public static string ProductIdPrefix = "sg.telrevo.lotg";

		public class ShopItem
		{
			public eShop_Id id;
			public eLocalizationId name;
			public eShop_CategoryId category;
			public eItemTypeId typeId;
			public string itemId;
			public int itemLv = 0;
			public int itemAmount;
			public int itemPercent = 0;
			public bool useOnBuy = false;
			public eItemTypeId payType;
			public float payAmount;
		}

		/// <summary>
		/// Indexed by the integer value of eShop_CategoryId. The constructor creates all seven
		/// lists before parsing, so lookups never meet a null list.
		/// </summary>
		public List<ShopItem>[] data = new List<ShopItem>[7];

		public ShopData (string csvContent)
		{
			for (int iTarget = 0; iTarget < 7; ++iTarget) {
				data [iTarget] = new List<ShopItem> ();
			}

			// The true argument tells CsvReader that the first record is a header row, which
			// GetFieldHeaders then returns.
			using (var reader = new LumenWorks.Framework.IO.Csv.CsvReader (new System.IO.StringReader (csvContent), true)) {
				int fieldCount = reader.FieldCount;
				string[] CSVHeader = reader.GetFieldHeaders ();

				/*** Shop.csv row index: START ***/
				int idxShopId = -1;
				int idxShopName = -1;
				int idxShopCategoryId = -1;
				int idxShopItemTypeId = -1;
				int idxShopItemId = -1;
				int idxShopItemLv = -1;
				int idxShopItemAmt = -1;
				int idxUseOnBuyFlag = -1;
				int idxShopItemPercent = -1;
				int idxPayTypeId = -1;
				int idxPayAmt = -1;

				// Unknown headers are ignored and column order does not matter. A duplicated
				// header keeps its last position.
				for (int i = 0; i < fieldCount; ++i) {
					switch (CSVHeader [i]) {
					case "Shop ID":
						idxShopId = i;
						break;
					case "Shop Name":
						idxShopName = i;
						break;
					case "Shop Category ID":
						idxShopCategoryId = i;
						break;
					case "Shop Item Type ID":
						idxShopItemTypeId = i;
						break;
					case "Shop Item ID":
						idxShopItemId = i;
						break;
					case "Shop Item Lv":
						idxShopItemLv = i;
						break;
					case "Shop Item Amt":
						idxShopItemAmt = i;
						break;
					case "Use On Buy Flag":
						idxUseOnBuyFlag = i;
						break;
					case "Shop Item Percent":
						idxShopItemPercent = i;
						break;
					case "Pay Type ID":
						idxPayTypeId = i;
						break;
					case "Pay Amt":
						idxPayAmt = i;
						break;
					default:
						break;
					}
				}

				// The checks run in a fixed order and stop at the first missing column, so each
				// load reports only one missing name.
				if (idxShopId < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopId");
					return;
				}

				if (idxShopName < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopName");
					return;
				}

				if (idxShopCategoryId < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopCategoryId");
					return;
				}

				if (idxShopItemTypeId < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopItemTypeId");
					return;
				}

				if (idxShopItemId < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopItemId");
					return;
				}

				if (idxShopItemLv < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopItemLv");
					return;
				}

				if (idxShopItemAmt < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopItemAmt");
					return;
				}

				if (idxShopItemPercent < 0) {
					LogError ("ShopData: Cannot found csv idx idxShopItemPercent");
					return;
				}

				if (idxUseOnBuyFlag < 0) {
					LogError ("ShopData: Cannot found csv idx idxUseOnBuyFlag");
					return;
				}

				if (idxPayTypeId < 0) {
					LogError ("ShopData: Cannot found csv idx idxPayTypeId");
					return;
				}

				if (idxPayAmt < 0) {
					LogError ("ShopData: Cannot found csv idx idxPayAmt");
					return;
				}
				/*** Shop.csv row index: END ***/
				while (reader.ReadNextRecord ()) {
					bool ok;

					eShop_CategoryId category;
					// The category is parsed first because it decides which list receives the
					// item.
					ok = DrUtils.GetEnum<eShop_CategoryId> (out category, reader[idxShopCategoryId]);
					if (!ok) {
						LogError ("Unsupported Shop_CategoryId! " + reader[idxShopCategoryId]);
						continue;
					}

					ShopItem item = new ShopItem ();

					ok = DrUtils.GetEnum<eShop_Id> (out item.id, reader[idxShopId]);
					if (!ok) {
						LogError ("Unsupported Shop_Id! " + reader[idxShopId]);
						continue;
					}
					ok = DrUtils.GetEnum<eLocalizationId> (out item.name, reader[idxShopName]);
					if (!ok) {
						LogError ("Unsupported ShopName! " + reader[idxShopName]);
					}
					item.category = category;
					ok = DrUtils.GetEnum<eItemTypeId> (out item.typeId, reader[idxShopItemTypeId]);
					if (!ok) {
						LogError ("Unsupported ShopItemTypeId! " + reader[idxShopItemTypeId]);
					}
					item.itemId = reader[idxShopItemId];
					// int.Parse and float.Parse throw on empty or non-numeric text. With no catch
					// here, the exception leaves the constructor.
					item.itemLv = int.Parse (reader[idxShopItemLv]);
					item.itemAmount = int.Parse (reader[idxShopItemAmt]);
					// The percent is parsed as a float and truncated, so "12.7" becomes 12.
					item.itemPercent = (int)(float.Parse (reader[idxShopItemPercent]));

					// Any nonzero integer, not only 1, sets useOnBuy.
					if (int.Parse(reader[idxUseOnBuyFlag]) == 0)
						item.useOnBuy = false;
					else
						item.useOnBuy = true;
					
					ok = DrUtils.GetEnum<eItemTypeId> (out item.payType, reader[idxPayTypeId]);
					if (!ok) {
						LogError ("Unsupported ShopItemTypeId! " + reader[idxPayTypeId]);
					}
					item.payAmount = float.Parse (reader[idxPayAmt]);

					// The category's integer value picks the list, and items keep CSV order within
					// it.
					data [(uint)category].Add (item);
				}
			}
		}

		/// <summary>
		/// Searches categories 0 through 6 in order, so if two items share an id, the one in the
		/// lower category wins.
		/// </summary>
		public ShopItem FindById(eShop_Id id)
		{
			for (int i = 0; i < 7; ++i) {
				ShopItem item = data [(uint)i].Find (e => e.id == id);
				if (item != null) {
					return item;
				}				
			}

			return null;
		}

		/// <summary>
		/// Compares the item id string exactly as read from the CSV, and returns null when nothing
		/// matches.
		/// </summary>
		public ShopItem FindByItemId(string itemId)
		{
			for (int i = 0; i < 7; ++i) {
				ShopItem item = data [(uint)i].Find (e => e.itemId == itemId);
				if (item != null) {
					return item;
				}				
			}

			return null;
		}

		void LogError (string msg)
		{
			UniversalLogger.LogError (msg);
		}

	}//end of ShopData

}//end of namespace
