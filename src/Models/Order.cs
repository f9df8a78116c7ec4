/*
 * Models a single purchase-order line (Order), a per-vendor order summary (OrderSummary) and a
 * retail location code/name pair, for storage with SQLite-net, for XML serialization and for data
 * binding. Order keeps raw server fields behind plain properties and works out display text,
 * colours and warnings from them each time they are read. Setting QtyOrder or Promoid marks the
 * line as changed, and QtyOrder also raises change notifications for the display properties that
 * depend on it. The supplier minimum and multiple rules give a warning and a corrected quantity
 * based on the current order quantity. The three costs live in one semicolon-separated string that
 * is split and parsed whenever a cost is read.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using LanvaTix.Models;
using LanvaTix.ViewModels;


namespace LanvaTix.Models
{
	/// <summary>
	/// Members marked Ignore are left out of the SQLite table, and those marked XmlIgnore are left
	/// out of XML output, so derived values are recomputed rather than stored.
	/// </summary>
	[Serializable]
	public class Order : ViewModelBaseNotify
	{

		private int _orderid;
		private int _statusty;
		private double _qtyOrder;
		private double _qtyorgrcv;
		private double _qtyrecvd;
		private int _orderno;
		private int _lineno;
		private int _seqno;
		private int _transnum;
		/// <summary>
		/// OrderMultiple of 1 or less turns off the multiple check. The Pack, Min and Mult texts
		/// appear only when their value is above 1.
		/// </summary>
		public int PackQty;
		public int MinOrderQty;
		public int OrderMultiple;
		private int _lineNum;
		public DateTime? LastPODate;
		private bool _bofl;
		private double _qtyrem;
		private double _costold;
		private double _price;
		private double _buyconv;
		private int _hhsalescd;
		private double _hhclist;
		private int _hhpickpg;
		private bool _qtycorrect;
		private bool _costupdfl;
		private bool _priceupdfl;
		private double _qtyorgord;
		private int _subedorderid;
		private double _avgcost;
		private bool _notefl;
		private double _factor;
		private double _weight;
		private double _costperamt;
		private double _rebatepct;
		private double _origavgcost;
		private double _lumpamt;
		private double _addonamt;
		private double _origaddon;
		private bool _discontinuedByVendor;
		private bool _discontinuedByStore;
		private bool _thereWereChanges;

		/// <summary>
		/// Set by calling code and only read here, to add "Offline" to LocalStatus.
		/// </summary>
		public bool IsOfflineOrder = false;

		public override string ToString()
		{
			return SKUNum + " " + Description1 + " Ord:" + _qtyOrder.ToString() + " Rcv:" + QtyRecvd.ToString();
		}

		public string ItemNumberAndPrice
		{
			get
			{
				return SKUNum + ": " + "Price " + PriceString;
			}
		}
		public string ItemNumberAndQtys
		{
			get
			{
				return SKUNum
						+ " "
						+ "Price:" + PriceString
						+ " Ord:" + QtyOrder.ToString()
						+ " Rcv:" + QtyRecvd.ToString()
					;
			}
		}
		public string ItemNumberAndOrderQty
		{
			get
			{
				return QtyOrder.ToString() + " of " + SKUNum + " @ " + PriceString;
			}
		}
		public string LabelLine1
		{
			get
			{
				return SKUNum
						+ "   "
						+ "Order:" + QtyOrder.ToString()
						+ " "
						+ Description1
					;
			}
		}
		public string LabelLine2
		{
			get
			{
				return
						"   Cost:" + Cost1.ToString()
						+ "  Price:" + Price.ToString()
						+ " " + Description2
					;
			}
		}

		public string Desc1AndPrice
		{
			get
			{
				return Description1 + ": " + "Price " + PriceString;
			}
		}

		public string OrderAndBuyUnit
		{
			get
			{
				return QtyOrder.ToString() + " " + BuyUnit;
			}
		}

		/// <summary>
		/// Text fields start as empty strings and dates start at DateTime.MinValue rather than
		/// null.
		/// </summary>
		private string _sKUNum = "";
		private string _supplier = "";
		private string _promoid = "";
		private string _pono = "";
		private DateTime _orderdt = DateTime.MinValue;
		private DateTime _recvddt = DateTime.MinValue;
		private DateTime _recondt = DateTime.MinValue;
		private string _layordid = "";
		private DateTime _processDt = DateTime.MinValue;
		private string _registerid = "";
		private string _rcvsku = "";
		private string _suppitem = "";
		private string _buyunit = "";
		public string TaxRate { get; set; } = "";
		public string TaxAmt { get; set; } = "";
		public string TaxGroup { get; set; } = "";
		public string TaxCode { get; set; } = "";
		private string _supptax = "";
		private string _hhbuyunit = "";
		private string _hhcklistid = "";
		private string _hhpicklist = "";
		private string _palmidlist = "";
		private string _exceptcds = "";
		private string _hhinvoice = "";
		private string _cost = "";
		private string _lumpdistcd = "";
		private string _costperdistcd = "";
		private string _rebatecd = "";
		private string _origcost = "";
		private string _addedinfo = "";
		private string _lumppolist = "";
		public string CrtEmpId { get; set; } = "";
		public DateTime CrtDtTm { get; set; } = DateTime.MinValue;
		public string ModEmpId { get; set; } = "";
		public DateTime ModDtTm { get; set; } = DateTime.MinValue;
		public string PrtEmpId { get; set; } = "";
		public DateTime PrtDtTm { get; set; } = DateTime.MinValue;
		public string UpdEmpId { get; set; } = "";
		public DateTime UpdDtTm { get; set; } = DateTime.MinValue;
		public string RecEmpId { get; set; } = "";
		public DateTime RecDtTm { get; set; } = DateTime.MinValue;
		private string _vguid = "";
		private string _groupid = "";
		private string _vendorId = "";
		private string _vendorName = "";

		[Ignore, XmlIgnore]
		public string DiscontinuedItemNumber { get; set; } = "";

		[Ignore, XmlIgnore]
		public string PreviousPromoId { get; set; } = "";

		public Order()
			: base()
		{ }

		/// <summary>
		/// Local SQLite row key, generated on insert and stored in column "_id". It is separate
		/// from OrderId.
		/// </summary>
		[PrimaryKey, AutoIncrement, Column("_id")]
		public int SQLOrderId { get; set; }
		public int OrderId
		{
			get { return _orderid; }
			set { _orderid = value; }
		}

		/// <summary>
		/// Picks the first non-empty value of Groupid and then Pono, falling back to the Orderno
		/// number as text. A null or empty Groupid or Pono is skipped.
		/// </summary>
		public string ParentKeyType
		{
			/* Groupid is the server id, Pono is the local server id, And orderno is the local id */
			get
			{
				if (this.Groupid != null && this.Groupid.Length > 0)
				{
					return this.Groupid;
				}
				if (this.Pono != null && this.Pono.Length > 0)
				{
					return this.Pono;
				}
				return this.Orderno.ToString();
			}
		}

		/// <summary>
		/// Unlike ParentKeyType, the choice depends on Statusty. An Entered line returns Pono and a
		/// Received line returns Groupid, even when that value is empty or null. Every other status
		/// uses the same Groupid, Pono, Orderno fallback as ParentKeyType.
		/// </summary>
		public string ParentKeyValue
		{ // Dynamic parent key depending on status
			get
			{
				switch ((OrderStatusType)this.Statusty)
				{
					case OrderStatusType.Entered:
						return this.Pono;
					case OrderStatusType.Received:
						return this.Groupid;
					default:
						if ((this.Groupid?.Length > 0))
							return this.Groupid;
						if ((this.Pono?.Length > 0))
							return this.Pono;
						return this.Orderno.ToString();
				}
			}
		}  // End PKey


		/// <summary>
		/// Alias of SKUNum that writes the same field. It is ignored for storage, so the value is
		/// persisted once, under SKUNum.
		/// </summary>
		[Ignore, XmlIgnore]
		public string ItemNumber
		{
			get { return SKUNum; }
			set { _sKUNum = value; }
		}
		public string SKUNum
		{
			get { return _sKUNum; }
			set { _sKUNum = value; }
		}
		public string Description1 { get; set; }
		public string Description2 { get; set; }

		public double QtyOnHand { get; set; }
		public string InvType { get; set; }

		public bool HasRetailLocation
		{
			get { return (this.RetailLocation?.Length > 0); }
		}
		public string RetailLocation { get; set; }

		public int Statusty
		{
			get { return _statusty; }
			set { _statusty = value; }
		}

		/// <summary>
		/// Casts Statusty to the enum only when it is 9 or less; larger codes read as None.
		/// </summary>
		[Ignore, XmlIgnore]
		public OrderStatusType StatusType
		{
			get
			{
				if (Statusty <= 9)
				{
					return (OrderStatusType)Statusty;
				}
				return OrderStatusType.None;
			}
		}

		/// <summary>
		/// Only an actual change has effects. Both change flags are set, and a line still in
		/// Entered status copies the new value into Qtyorgord. Notifications go out for the display
		/// properties computed from the quantity, so bound views refresh.
		/// </summary>
		public double QtyOrder
		{
			get { return _qtyOrder; }
			set
			{
				if (_qtyOrder != value)
				{
					_qtyOrder = value;
					ThereWereChanges = true;
					ThereAreLocallyUnsavedChanges = true;
					if (this.StatusType == OrderStatusType.Entered)
						Qtyorgord = _qtyOrder;
					this.OnPropertyChanged("QtyOrder");
					this.OnPropertyChanged("OrderAndBuyUnit");
					this.OnPropertyChanged("QtyOrderString");
					this.OnPropertyChanged("EditFactorReason");
					this.OnPropertyChanged("QtyColor");
				}
			}
		}

		#region Supplier Pack, Min, and Multiple Rules

		/// <summary>
		/// True whenever EditFactorReason reports a minimum or multiple violation. This drives
		/// QtyColor and DescColor.
		/// </summary>
		public bool ThereIsEditFactorWarningMessage
		{
			get { return (this.EditFactorReason != string.Empty); }
		}

		/// <summary>
		/// Checks the minimum first and returns at once, so a quantity below the minimum is
		/// reported for that alone. The multiple test truncates the quantity to an int before
		/// DivRem. With OrderMultiple 6, a quantity of 7 gives remainder 1 and a message, while 6.5
		/// truncates to 6 and passes.
		/// </summary>
		public string EditFactorReason
		{
			get
			{
				if (this._qtyOrder < this.MinOrderQty)
					return String.Format("{0} is less than min {1}", _qtyOrder, MinOrderQty);

				if (this.OrderMultiple > 1)
				{
					var remqmin = 0;
					var div = (int)_qtyOrder;
					var q1 = Math.DivRem(div, OrderMultiple, out remqmin);
					if (remqmin > 0)
					{
						return String.Format("{0} must be multiple of {1}", _qtyOrder, OrderMultiple);
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Mirrors the checks in EditFactorReason. Below the minimum it returns MinOrderQty as it
		/// is, without the multiple step. Otherwise it rounds up to the next multiple: 7 with
		/// OrderMultiple 6 gives DivRem quotient 1, so (1 + 1) * 6 = 12. When no rule applies it
		/// returns the quantity truncated to an int.
		/// </summary>
		public int SuggestedQty
		{
			get
			{
				if (this._qtyOrder < this.MinOrderQty)
					return this.MinOrderQty;

				if (this.OrderMultiple > 1)
				{
					var remqmin = 0;
					var div = (int)_qtyOrder;
					var q1 = Math.DivRem(div, OrderMultiple, out remqmin);
					if (remqmin > 0)
					{
						return (q1 + 1) * OrderMultiple;
					}
				}
				// nothing to fix, so return actual order qty.
				return (int)_qtyOrder;
			}
		}

		/// <summary>
		/// Assigns through QtyOrder so the change flags and notifications fire, and returns true
		/// only when the quantity changed. Because SuggestedQty truncates, a fractional quantity
		/// such as 6.5 with multiple 6 is replaced by 6.
		/// </summary>
		public bool ApplyEditFactorIfRequired()
		{
			var ret = false;
			if (this.SuggestedQty != _qtyOrder)
			{
				this.QtyOrder = this.SuggestedQty;
				ret = true;
			}

			// Removes every "E" from the exception codes, whether or not the quantity changed.
			Exceptcds = Exceptcds.Replace("E", "");

			return ret;
		}

		/// <summary>
		/// Works only for a discontinued line. It looks for "try" in Description1, ignoring case,
		/// and reads the text that follows with dashes, spaces and # removed, keeping at most seven
		/// characters. The result is returned only if it parses as an integer whose text is exactly
		/// seven digits. So "Use TRY 123-4567" yields "1234567", while a shorter number or one with
		/// a leading zero yields "".
		/// </summary>
		public string SuggestedItemNumber
		{
			get
			{
				if (this.Discontinued)
				{
					// IndexOf returns -1 when "try" is absent, which makes this 2, and the next
					// check rejects it.
					int tryItemAt = this.Description1.ToLower().IndexOf("try") + 3;
					if (tryItemAt >= 3)
					{
						var possibleItemNumber = this.Description1.Substring(tryItemAt).Replace("-", "").Replace(" ", "").Replace("#", "");
						if (possibleItemNumber.Length >= 7)
							possibleItemNumber = possibleItemNumber.Substring(0, 7);
						var y = 0;
						if (int.TryParse(possibleItemNumber, out y))
						{
							var item7 = y.ToString();
							if (item7.Length == 7)
								return item7;
						}
					}
				}
				return "";
			}
		}

		#region Discontinued Items

		public bool Discontinued
		{
			// For now, discontinued at store & vendor are displayed together
			get { return (this.DiscontinuedByStore | this.DiscontinuedByVendor); }
		}

		public bool NotDiscontinued
		{
			get { return !this.Discontinued; }
		}

		public bool IsOnMiscOrder
		{
			get { return (this.IsOnMiscOrderMessage.Trim() != ""); }
		}

		/// <summary>
		/// The text is never empty, because the literal spaces are always added, so IsOnMiscOrder
		/// trims it before checking.
		/// </summary>
		public string IsOnMiscOrderMessage
		{
			get
			{
				return
							((this.IsOnOrder ? ($"{this.PrevQtyOnOrder} on Prev. Order ") : "")
							+ " "
							+ (this.IsOnSpecOrder ? ($"Spec {this.PrevQtyOnSpec} ") : "")
							+ (this.IsOnPromoOrder ? ($"Promo {this.PrevQtyOnPromo}") : "")
							+ " "
						);
			}
		}

		public bool IsOnOrder
		{
			get { return (this.PrevQtyOnOrder > 0); }
		}
		/// <summary>
		/// Any positive value makes IsOnOrder true and adds the quantity to IsOnMiscOrderMessage,
		/// OnOrderNote and LocalStatus.
		/// </summary>
		public double PrevQtyOnOrder { get; set; }

		public bool IsOnSpecOrder
		{
			get { return (this.PrevQtyOnSpec > 0); }
		}
		public double PrevQtyOnSpec { get; set; }

		public bool IsOnPromoOrder
		{
			get { return (this.PrevQtyOnPromo > 0); }
		}
		public double PrevQtyOnPromo { get; set; }
		public DateTime LastOrderDateTime { get; set; }

		/// <summary>
		/// Makes the same quantity correction as ApplyEditFactorIfRequired, but leaves Exceptcds
		/// untouched.
		/// </summary>
		public bool FixEditFactor()
		{
			var b = false;
			if (this._qtyOrder != this.SuggestedQty )
			{
				this.QtyOrder = this.SuggestedQty;
				b = true;
			}
			return b;
		}

		/// <summary>
		/// Vendor discontinuation takes precedence when both flags are set.
		/// </summary>
		public string DiscontinuedMessage
		{
			get
			{
				if (this._discontinuedByVendor)
					return "Discontinued By Vendor";
				if (this._discontinuedByStore)
					return "Discontinued By Store";
				return "";
			}
		}

		/// <summary>
		/// Setting this raises no property-change notification, either for itself or for the colour
		/// and message properties derived from it.
		/// </summary>
		public bool DiscontinuedByVendor
		{
			get
			{
				return this._discontinuedByVendor;
			}
			set
			{
				if (value != this._discontinuedByVendor)
				{
					this._discontinuedByVendor = value;
				}
			}
		}

		public bool DiscontinuedByStore
		{
			get
			{
				return this._discontinuedByStore;
			}
			set
			{
				if (value != this._discontinuedByStore)
				{
					this._discontinuedByStore = value;
				}
			}
		}
		public string ItemNumberColor => this.DescColor;
		public string QtyColor { get { return (ThereIsEditFactorWarningMessage ? "Red" : "DarkBlue"); } }
		public string DescColor { get { return (this.ThereIsEditFactorWarningMessage | this.Discontinued ? "Red" : "DarkBlue"); } }
		public string DiscontinuedColor { get { return (this.Discontinued ? "Red" : "DarkBlue"); } }
		/// <summary>
		/// Checks in order: discontinued, then any non-empty Promoid, then an edit-factor warning.
		/// So a discontinued promo line shows MistyRose.
		/// </summary>
		public string ItemNumberBackgroundColor
		{
			get
			{
				if (this.Discontinued)
					return "MistyRose";
				if (this.Promoid != string.Empty)
					return "LightYellow";
				if (this.EditFactorReason != string.Empty)
					return "LightPink";
				return "Transparent";
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Quantity in stock units, found as BuyConv times the buy-unit quantity: 2 ordered with
		/// BuyConv 12 gives 24.
		/// </summary>
		[Ignore, XmlIgnore]
		public double QtyOrderStock
		{
			get { return BuyConv * _qtyOrder; }
		}

		/// <summary>
		/// Empty unless BuyConv differs from 1 by more than 0.01, so lines bought in the stock unit
		/// show no conversion.
		/// </summary>
		public string QtyOrderString
		{
			get
			{
				if (Math.Abs(1.0 - BuyConv) > 0.01)
				{
					return String.Format("({0} ({1})", this.QtyOrderStock, this.StockUnit);
				}
				return "";
			}
		}

		/// <summary>
		/// The getter replaces a BuyConv still at its zero default with 1. The setter writes the
		/// field directly, skipping the change flags, the Qtyorgord copy and the notifications that
		/// QtyOrder raises.
		/// </summary>
		[Ignore, XmlIgnore]
		public double QtyOrderBuy
		{
			get
			{
				if (BuyConv == 0)
				{
					BuyConv = 1.0;
				}
				return _qtyOrder;
			}
			set
			{
				_qtyOrder = value;
				OnPropertyChanged("QtyOrderBuy");
				OnPropertyChanged("ItemNumberOrderQtyCost");
			}
		}

		public double QtyOrgRcv
		{
			get { return _qtyorgrcv; }
			set { _qtyorgrcv = value; }
		} /* Qty on order when order was loaded from server */

		/// <summary>
		/// Set by the QtyOrder, QtyRecvd and Promoid setters. Raising LocalStatus here keeps its
		/// "Edited" marker in step.
		/// </summary>
		[Ignore, XmlIgnore]
		public Boolean ThereWereChanges  // true if qty recvd or qty order was changed locally.
		{
			get { return _thereWereChanges; }
			set
			{
				if (_thereWereChanges != value)
				{
					_thereWereChanges = value;
					this.OnPropertyChanged("ThereWereChanges");
					this.OnPropertyChanged("LocalStatus");
				}
			}
		}  
		/// <summary>
		/// Set only by the QtyOrder and Promoid setters in this class.
		/// </summary>
		[Ignore] [XmlIgnore] public bool ThereAreLocallyUnsavedChanges { get; set; } = false;

		/// <summary>
		/// A change sets ThereWereChanges, which also refreshes LocalStatus, while
		/// ThereAreLocallyUnsavedChanges is not set. The
		/// notification is raised after the new value is stored.
		/// </summary>
		public double QtyRecvd
		{
			get { return _qtyrecvd; }
			set
			{
				if (value != _qtyrecvd)
				{
					_qtyrecvd = value;
					ThereWereChanges = true;
					OnPropertyChanged("QtyRecvd");
				}
				_qtyrecvd = value;
			}
		}

		public string Supplier
		{
			get { return _supplier; }
			set { _supplier = value; }
		}

		public int Orderno
		{
			get { return _orderno; }
			set { _orderno = value; }
		}

		public int Lineno
		{
			get { return _lineno; }
			set { _lineno = value; }
		}

		public int Seqno
		{
			get { return _seqno; }
			set { _seqno = value; }
		}

		/// <summary>
		/// A change sets both change flags but raises no notification for Promoid or for the
		/// colours that depend on it.
		/// </summary>
		public string Promoid
		{
			get { return _promoid; }
			set
			{
				if (_promoid != value)
				{
					_promoid = value;
					ThereAreLocallyUnsavedChanges = true;
					ThereWereChanges = true;
				}
			}
		}

		/// <summary>
		/// Green when the exception codes contain "P", otherwise yellow.
		/// </summary>
		public string PromoColor
		{
			get { return (this.Exceptcds.Contains("P")? "LightGreen" : "lightYellow");  }
		}

		public string Pono
		{
			get { return _pono; }
			set { _pono = value; }
		}

		public DateTime Orderdt
		{
			get { return _orderdt; }
			set { _orderdt = value; }
		}

		public DateTime Recvddt
		{
			get { return _recvddt; }
			set { _recvddt = value; }
		}

		public DateTime Recondt
		{
			get { return _recondt; }
			set { _recondt = value; }
		}

		public string Layordid
		{
			get { return _layordid; }
			set { _layordid = value; }
		}

		public DateTime ProcessDt
		{
			get { return _processDt; }
			set { _processDt = value; }
		}

		public string RegisterID
		{
			get { return _registerid; }
			set { _registerid = value; }
		}

		public int TransNum
		{
			get { return _transnum; }
			set { _transnum = value; }
		}

		public int LineNum
		{
			get { return _lineNum; }
			set { _lineNum = value; }
		}

		public bool Bofl
		{
			get { return _bofl; }
			set { _bofl = value; }
		}

		public string Rcvsku
		{
			get { return _rcvsku; }
			set { _rcvsku = value; }
		}

		public double Qtyrem
		{
			get { return _qtyrem; }
			set { _qtyrem = value; }
		}

		public double Costold
		{
			get { return _costold; }
			set { _costold = value; }
		}

		public double Price
		{
			get { return _price; }
			set
			{
				_price = value;
				OnPropertyChanged("Price");
			}
		}
		/// <summary>
		/// Always shows a dollar sign and three decimals, so 4.5 becomes "$4.500". The label
		/// properties above use this text.
		/// </summary>
		public string PriceString
		{
			get
			{
				return String.Format("${0:0.000}",_price);
			}
		}

		public string Suppitem
		{
			get { return _suppitem; }
			set { _suppitem = value; }
		}

		/// <summary>
		/// Trims surrounding whitespace on assignment.
		/// </summary>
		public string BuyUnit
		{
			get { return _buyunit; }
			set { _buyunit = value.Trim(); }
		}

		public string StockUnit { get; set; }
		/// <summary>
		/// A zero conversion factor is stored as 1, so it counts as one stock unit per buy unit.
		/// </summary>
		public double BuyConv
		{
			get { return _buyconv; }
			set
			{
				_buyconv = value;
				if (_buyconv == 0.0)
				{
					_buyconv = 1.0;
				}
			}
		}

		/// <summary>
		/// Joins the three rule texts, each either empty or ending in a space. Min 12 and multiple
		/// 6 give "Min 12 Mult 6 ".
		/// </summary>
		public string OrderWarning
		{
			get
			{
				return PackRule + MinRule + MultRule;
			}
		}
		
		public string OnOrderNote
		{
			get
			{
				var header = "";
				if (this.PrevQtyOnOrder > 0)
					header = String.Format("{0} on previous order", this.PrevQtyOnOrder);
				return header ?? "";
			}
		}

		/// <summary>
		/// The pack size is shown only when no order multiple above 1 applies, so it does not
		/// appear next to the Mult text.
		/// </summary>
		public string PackRule
		{
			get
			{
				var rule = (PackQty > 1 & OrderMultiple <= 1) ? String.Format("Pack {0} ", this.PackQty) : "";
				return rule ?? "";
			}
		}

		public string MinRule
		{
			get
			{
				var rule = (MinOrderQty > 1) ? String.Format("Min {0} ", MinOrderQty) : "";
				return rule ?? "";
			}
		}

		public string MultRule
		{
			get
			{
				var rule = (OrderMultiple > 1) ? String.Format("Mult {0} ", OrderMultiple) : "";
				return rule ?? "";
			}
		}

		public string Supptax
		{
			get { return _supptax; }
			set { _supptax = value; }
		}

		public string Hhbuyunit
		{
			get { return _hhbuyunit; }
			set { _hhbuyunit = value; }
		}

		public string Hhcklistid
		{
			get { return _hhcklistid; }
			set { _hhcklistid = value; }
		}

		public int Hhsalescd
		{
			get { return _hhsalescd; }
			set { _hhsalescd = value; }
		}

		public double Hhclist
		{
			get { return _hhclist; }
			set { _hhclist = value; }
		}

		public int Hhpickpg
		{
			get { return _hhpickpg; }
			set { _hhpickpg = value; }
		}

		public bool Qtycorrect
		{
			get { return _qtycorrect; }
			set { _qtycorrect = value; }
		}

		public bool Costupdfl
		{
			get { return _costupdfl; }
			set { _costupdfl = value; }
		}

		public bool Priceupdfl
		{
			get { return _priceupdfl; }
			set { _priceupdfl = value; }
		}

		public string Hhpicklist
		{
			get { return _hhpicklist; }
			set { _hhpicklist = value; }
		}

		public string Palmidlist
		{
			get { return _palmidlist; }
			set { _palmidlist = value; }
		}

		public double Qtyorgord
		{
			get { return _qtyorgord; }
			set { _qtyorgord = value; }
		}

		public string Exceptcds
		{
			get { return _exceptcds; }
			set
			{
				_exceptcds = value;
				OnPropertyChanged("Exceptcds");
			}
		}

		public int Subedorderid
		{
			get { return _subedorderid; }
			set { _subedorderid = value; }
		}

		public string Hhinvoice
		{
			get { return _hhinvoice; }
			set { _hhinvoice = value; }
		}

		public string CostsSemiColon
		{
			get { return _cost; }
			set { _cost = value; }
		}

		public double Cost1 { get { return this.CostByIndex(1); } }

		public double Cost2 {get{ return this.CostByIndex(2);}}

		public double Cost3 {get{ return this.CostByIndex(3);} }
		
		/// <summary>
		/// The index is 1-based and must be 1 to 3; anything else throws. Values come from Costs,
		/// which gives "0" for all three when the stored text does not split into exactly three
		/// parts, so "1.5;2" reads as 0. A part that does not parse, such as the empty middle of
		/// "1;;2", throws. Parsing follows the current culture, as double.TryParse does.
		/// </summary>
		public double CostByIndex(int index)
		{ 
			double cost = 0;
			if (index >= 1 & index <= 3)
			{
				if (_cost != null)
				{
					if (double.TryParse(this.Costs[index - 1], out cost))
					{
						return cost;
					}
					throw new Exception("Cannot interpret cost " + index.ToString() + " from " + _cost);
				}
				throw new Exception("Cannot interpret cost " + index.ToString() + " from null cost array");
			}
			else
			{
				throw new Exception("Cannot interpret cost " + index.ToString() + ". Index out of range.");
			}
		}

		/// <summary>
		/// Split on read and rebuilt on write, and a read always yields exactly three strings.
		/// Writing an array with any other number of elements stores "0;0;0".
		/// </summary>
		[Ignore, XmlIgnore]
		public string[] Costs
		{
			get
			{
				// cost is a semicolon delimited set of cost1;cost2;cost3
				string[] costs = { "0", "0", "0" };
				if (_cost != null)
				{
					string[] costsf = _cost.Split(';');
					if (costsf.GetUpperBound(0) == (3 - 1))
					{
						return costsf;
					}
				}
				return costs;
			}
			set
			{
				//cost is a semicolon delimited set of cost1;cost2;cost3
				if (value.GetUpperBound(0) == (3 - 1))
				{
					_cost = value[0] + ';' + value[1] + ';' + value[2];
					return;
				}
				_cost = "0;0;0";
			}
		}
		/// <summary>
		/// Three-decimal text of each cost. Reading one throws in the same cases as CostByIndex.
		/// </summary>
		private string DisplayCost1 { get { return String.Format("{0:0.000}", CostByIndex(1)); } }
		private string DisplayCost2 { get { return String.Format("{0:0.000}", CostByIndex(2)); } }
		private string DisplayCost3 { get { return String.Format("{0:0.000}", CostByIndex(3)); } }


		/// <summary>
		/// Shares its field with CostsSemiColon but is excluded only from XML, so XML carries the
		/// cost text once, through CostsSemiColon.
		/// </summary>
		[XmlIgnore]
		public string CostString
		{
			get { return _cost; }
			set { _cost = value; }
		}

		public double Avgcost
		{
			get { return _avgcost; }
			set { _avgcost = value; }
		}

		public bool Notefl
		{
			get { return _notefl; }
			set { _notefl = value; }
		}

		public double Factor
		{
			get { return _factor; }
			set { _factor = value; }
		}

		public double Weight
		{
			get { return _weight; }
			set { _weight = value; }
		}

		public string Lumpdistcd
		{
			get { return _lumpdistcd; }
			set { _lumpdistcd = value; }
		}

		public double Costperamt
		{
			get { return _costperamt; }
			set { _costperamt = value; }
		}

		public string Costperdistcd
		{
			get { return _costperdistcd; }
			set { _costperdistcd = value; }
		}

		public string Rebatecd
		{
			get { return _rebatecd; }
			set { _rebatecd = value; }
		}

		public double Rebatepct
		{
			get { return _rebatepct; }
			set { _rebatepct = value; }
		}

		public string Origcost
		{
			get { return _origcost; }
			set { _origcost = value; }
		}

		public double Origavgcost
		{
			get { return _origavgcost; }
			set { _origavgcost = value; }
		}

		public string Addedinfo
		{
			get { return _addedinfo; }
			set { _addedinfo = value; }
		}

		public double Lumpamt
		{
			get { return _lumpamt; }
			set { _lumpamt = value; }
		}

		public double Addonamt
		{
			get { return _addonamt; }
			set { _addonamt = value; }
		}

		public double Origaddon
		{
			get { return _origaddon; }
			set { _origaddon = value; }
		}

		public string Lumppolist
		{
			get { return _lumppolist; }
			set { _lumppolist = value; }
		}

		/// <summary>
		/// Returns "" when the stored guid text is null.
		/// </summary>
		public string VguidString
		{
			get { if (_vguid != null) return _vguid; return ""; }
			set { _vguid = value; }
		}

		public string Groupid
		{
			get { return _groupid; }
			set { _groupid = value; }
		}

		public string VendorID
		{
			get { return _vendorId; }
			set { _vendorId = value; }
		}

		public string VendorName
		{
			get { return _vendorName; }
			set { _vendorName = value; }
		}


		/// <summary>
		/// Storage form of Barcodes: SQLite keeps this joined string, while XML keeps the list,
		/// since each is excluded from the other's format. Setting "" gives a list holding one
		/// empty string, and an empty list reads back as "".
		/// </summary>
		[XmlIgnore]
		public string BarcodesConcatted
		{
			get
			{
				return String.Join("~", Barcodes.ToArray());
			}
			set
			{
				Barcodes = value.Split('~').ToList<string>();
			}
		}


		[Ignore, XmlIgnore]
		public List<PalmItem> PalmItems { get; set; }


		[Ignore]
		public List<string> Barcodes { get; set; } = new List<string>();

		/// <summary>
		/// Combines the edit, offline and previous-order markers. Each absent part leaves only its
		/// separating space, so a line with none of them reads as two spaces.
		/// </summary>
		public string LocalStatus
		{
			get 
			{
				var ret = 
					($"{(this.ThereWereChanges ? "Edited " : "")} "
					+ $"{(this.IsOfflineOrder ? "Offline " : "")} "
					+ $"{(this.IsOnOrder ? $"{this.PrevQtyOnOrder} On Ord " : "")}");
				return ret;
			}
		}

	}  // End of Order class

	/// <summary>
	/// Response object representing a subset of orders (or info about an order)
	/// as defined by the filter and this class' various properties
	/// </summary>
	public class OrderSummary : ViewModelBaseNotify
	{
		public Guid VendorGuid { get; set; }
		public string VendorID { get; set; }
		public string VendorName { get; set; }
		public String GroupID { get; set; }
		public String PONo { get; set; }
		public String OrderNo { get; set; }
		public DateTime OrderDate { get; set; }
		public DateTime ReceivedDate { get; set; }
		public int NumberOfLines { get; set; }
		/// <summary>
		/// A list of orders that replaced orders from the server
		/// </summary>
		public List<Order> LocallySavedOrders { get; set; } = new List<Order>();
		/// <summary>
		/// Counts the locally saved replacement lines, which StatsLabel reports when there is at
		/// least one.
		/// </summary>
		public int NumberOfLocallySavedLines {
				get { return this.LocallySavedOrders.Count; }
			}
		private double _totalCost;
		/// <summary>
		/// Also notifies LabelLinesSummary, which shows this total.
		/// </summary>
		public double TotalCost { get { return _totalCost; }
			set 
			{
				_totalCost = value;
				this.OnPropertyChanged("TotalCost");
				this.OnPropertyChanged("LabelLinesSummary");
			}
		}
		public double TotalRetail { get; set; }
		public string Status { get { return StatusType.ToString(); } }
		/// <summary>
		/// True for Updated status only.
		/// </summary>
		public bool IsReceiving { get { return (StatusType == OrderStatusType.Updated); } }
		public String StatsLabel { get { return string.Format("{0} {1} Lines. {2}", StatusType, NumberOfLines, (NumberOfLocallySavedLines > 0 ? string.Format("{0} locally saved lines.", NumberOfLocallySavedLines) : "")); } }
		public OrderStatusType StatusType { get; set; }
		public ObservableCollection<string> PalmIDs { get; set; }
		/// <summary>
		/// Empty when PalmIDs is null or has no entries; otherwise the IDs are joined with commas.
		/// </summary>
		public string PalmIdStrings { get { return (null == this.PalmIDs ? "" : PalmIDs.Count == 0 ? "" : string.Join(",", PalmIDs)); } }

		public OrderSummary()
		{
		}
		/// <summary>
		/// Starts a blank Entered order for the vendor, dated now. Guid.Parse throws if the vendor
		/// guid text is not a valid GUID.
		/// </summary>
		public OrderSummary(VendorSummary vSumm)
		{
			this.VendorGuid = Guid.Parse(vSumm.VendorGuid);
			this.VendorID = vSumm.VendorID;
			this.VendorName = vSumm.VendorName;
			this.GroupID = "";
			this.PONo = "";
			this.OrderNo = "";
			this.OrderDate = DateTime.Now;
			this.ReceivedDate = DateTime.Now;
			this.NumberOfLines = 0;
			this.StatusType = OrderStatusType.Entered;
		}
		public OrderSummary(Guid newVGuid, string newVendorID, string newVName,
			String newGroupID, String newPONo, String newOrderNo, DateTime newOrderDate, DateTime newReceivedDate,
			Int32 newNumberOfLines, OrderStatusType ordStatType)
		{
			this.VendorGuid = newVGuid;
			this.VendorID = newVendorID;
			this.VendorName = newVName;
			this.GroupID = newGroupID;
			this.PONo = newPONo;
			this.OrderNo = newOrderNo;
			this.OrderDate = newOrderDate;
			this.ReceivedDate = newReceivedDate;
			this.NumberOfLines = newNumberOfLines;
			this.StatusType = ordStatType;
		}

		/// <summary>
		/// GroupID is used when it is non-empty. Otherwise PONo is returned, whatever the status.
		/// </summary>
		public string OrderKey
		{ get
			{
				if (this.GroupID != null && this.GroupID.Length > 0)
				{
					return this.GroupID;
				}
				else if (this.StatusType == OrderStatusType.Updated)
				{
					return this.PONo;
				}
				else
				{
					return this.PONo;
				}
			}
		}

		/// <summary>
		/// Only Entered and Updated statuses get a key. A PONo or GroupID that is null, empty or
		/// "-1" shows as "default", and every other status reads "No Group/PO".
		/// </summary>
		public string DisplayKey
		{
			get
			{
				if (this.StatusType == OrderStatusType.Entered)
				{
					if ((this.PONo != null && this.PONo != "-1" && this.PONo != ""))
					{
						return "Purchase Order: " + this.PONo;
					}
					else
					{
						return "Purchase Order: default";
					}
				}
				else if (this.StatusType == OrderStatusType.Updated)
				{
					if ((this.GroupID != null && this.GroupID != "-1" && this.GroupID != ""))
					{
						return "Group: " + this.GroupID;
					}
					else
					{
						return "Group: default";
					}
				}
				return "No Group/PO";
			}
		}
		/// <summary>
		/// Totals are printed unformatted here, unlike LabelLinesSummary, which uses two decimals.
		/// </summary>
		public String Label
		{ 
			get
			{
				return String.Format("{0} {1} {2} lines Cost:{3} Ret:{4}",
						DisplayKey, OrderDate.Date.ToShortDateString(), this.NumberOfLines, TotalCost, TotalRetail);
			}
		}
		public string VendorAndPO
		{
			get
			{
				return this.VendorName + " " + this.DisplayKey;
			}
		}

		public string LabelLinesSummary
		{ 
			get
			{
				return String.Format("{0} lines Cost:{1} Ret:{2}",this.NumberOfLines,this.TotalCost.ToString("F2"),this.TotalRetail.ToString("F2"));
			}
		}


		public override string ToString()
		{ 
			return this.OrderKey + "  " + this.OrderDate.ToString() + "  " + this.NumberOfLines.ToString() + " lines";	
		}
	} // End OrderSummary class

	/// <summary>
	/// Code and name pair for display; ToString returns CodeAndName, so lists show both.
	/// </summary>
	public class RetailLocation
	{
		private string _code;
		private string _name;
		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		public override string ToString()
		{
			return this.CodeAndName;
		}
		/// <summary>
		/// Pads the code to five characters so names line up: "A1" is followed by four spaces
		/// before the name.
		/// </summary>
		public string CodeAndName
		{
			get
			{
				return Code.PadRight(5) + " " + _name;
			}
		}
	}

}
