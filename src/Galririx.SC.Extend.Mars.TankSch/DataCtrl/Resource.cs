/*
 * Wraps a resource record from the data source and keeps the sequence of parts scheduled on it.
 * For non-finite resources it looks up the linked secondary constraint on the planning board and
 * reports its state at a given time. ResourceContol caches one Resource per record number, so
 * products added through AddSchedProduct persist across lookups. Consecutive quantities of the
 * same part merge into the last entry until that entry meets the minimum order quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Preactor;
using static Galririx.SC.Extend.Common.DataSource;
using Galririx.SC.Extend.Common;

namespace Galririx.SC.Extend.Mars.Model
{
	public class Resource
	{
		private int record;
		public int Key;
		public string Name;
		private List<SchedProducts> listSchedProducts;
		
		public List<ForceChangePart> listChangePart;
		public DateTime CapacityTime;
		public DateTime TankStatusChangeTime;
		public bool IsFinite;
		public int BelongLine;

		public int TankKey;
		public Resource(int record)
		{
			this.record = record;
			Key = Source.ReadFieldInt(GlobalPara.resource, "Number", record);
			Name = Source.ReadFieldString(GlobalPara.resource, "Name", record);
			IsFinite = Source.ReadFieldBool(GlobalPara.resource, "Finite Toggle", record);

			CapacityTime = GlobalPara.CurrentTime;
			TankStatusChangeTime = GlobalPara.CurrentTime;
			BelongLine = Source.ReadFieldInt(GlobalPara.resource, "LineBelonging", record);
			TankKey = Source.ReadFieldInt(GlobalPara.resource, "Secondary Constraints", record, 1);

			listSchedProducts = new List<SchedProducts>();
			listChangePart = new List<ForceChangePart>();
		}

		public bool NoSchedProduct
		{
			get { return listSchedProducts.Count == 0; }
		}

		/// <summary>
		/// Finite resources always return false here. Otherwise the tank's current value at t
		/// counts as empty below 0.1, and false is returned if the tank record is not found.
		/// </summary>
		public bool IsEmpty(DateTime t)
		{
			bool ret = false;
			if(IsFinite)
			{
				return ret;
			}
			int recTank = Source.GetRecordNumber(GlobalPara.sc, new PrimaryKey(TankKey));
			if(recTank > 0)
			{
				if(PlanningBoard.GetSecondaryResourceCurrentState(recTank, t).CurrentValue < 0.1)
				{
					ret = true;
				}
			}
			return ret;
		}

		public string CurSchedPartNo
		{
			get
			{
				string ret = "";
				if (listSchedProducts.Count > 0)
				{
					ret = listSchedProducts.LastOrDefault().PartNo;
				}
				return ret;
			}
		}

		/// <summary>
		/// With the MOQ 500 and a last entry of the same part at 300, adding 250 gives 550; a
		/// further add then starts a new entry. A different part always starts a new entry.
		/// </summary>
		public void AddSchedProduct(string part, double qty)
		{
			if (part == CurSchedPartNo)
			{
				if (!IsMetMOQ())
				{
					listSchedProducts.LastOrDefault().Quantity += qty;
				}
				else
				{
					listSchedProducts.Add(new SchedProducts(part, qty));
				}
				
			}
			else
			{
				listSchedProducts.Add(new SchedProducts(part, qty));
			}
		}

		public bool IsMetMOQ()
		{
			bool ret = false;
			if(BelongLine != 2)
			{
				return ret;
			}
			Material material = MaterialControl.FindByPartNo(CurSchedPartNo);
			if(material == null)
			{
				return ret;
			}
			if(listSchedProducts.LastOrDefault().Quantity + 0.1 >= material.MOQ)
			{
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Returns the tank's high value minus its current value at t, for example 100 − 30 = 70,
		/// or 0 when the resource is finite or the tank record is missing.
		/// </summary>
		public double GetRestCapacity(DateTime t)
		{
			double ret = 0;
			if (IsFinite)
			{
				return ret;
			}
			int recTank = Source.GetRecordNumber(GlobalPara.sc, new PrimaryKey(TankKey));
			if (recTank > 0)
			{
				ConstraintValue retValue = PlanningBoard.GetSecondaryResourceCurrentState(recTank, t);
				ret = (retValue.HighValue - retValue.CurrentValue);
			}
			return ret;
		}

		/// <summary>
		/// Returns 0 under the same conditions as GetRestCapacity.
		/// </summary>
		public double GetCurOccupied(DateTime t)
		{
			double ret = 0;
			if (IsFinite)
			{
				return ret;
			}
			int recTank = Source.GetRecordNumber(GlobalPara.sc, new PrimaryKey(TankKey));
			if (recTank > 0)
			{
				ret = PlanningBoard.GetSecondaryResourceCurrentState(recTank, t).CurrentValue;
			}
			return ret;
		}
	}

	public class SchedProducts
	{

		private string partNo;
		private double quantity;
		
		public SchedProducts(string part, double qty)
		{
			partNo = part;
			quantity = qty;
		}

		public string PartNo
		{
			get { return partNo; }
		}

		public double Quantity
		{
			get { return quantity; }
			set { quantity = value; }
		}
	}

	public class ForceChangePart
	{
		private string partNo;
		private DateTime time;

		public ForceChangePart(string part, DateTime t)
		{
			partNo = part;
			time = t;
		}

		public string PartNo
		{
			get { return partNo; }
		}

		public DateTime Time
		{
			get { return time; }
		}
	}

	public class ResourceContol
	{
		/// <summary>
		/// Shared static cache keyed by record number; GetObj creates and stores an entry on first
		/// request.
		/// </summary>
		public static Dictionary<int, Resource> Datas = new Dictionary<int, Resource>();

		public static Resource GetObj(int record)
		{
			Resource rec = null;
			if(Datas.ContainsKey(record))
			{
				rec = Datas[record];
			}
			else
			{
				rec = new Resource(record);
				Datas.Add(record, rec);
			}
			return rec;
		}
	}
}
