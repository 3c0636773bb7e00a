/*
 * Resolves a comma-separated list of board descriptions into board infos plus per-board peripheral
 * masks and uids, and answers peripheral queries across all boards. A peripheral is addressed by
 * one integer, board index times 100 plus its index on that board, which getPeriphIds produces and
 * getBoard, getBoardPort and getBoardInterrupt decode. Every search goes through getPeriphTypes
 * for matching and isAvailable for the mask filter. getPeriphIdsFromStringDesc turns text tokens
 * into such ids. setBoardsName replaces all three arrays together, so their indexes stay aligned.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class DeviceBoards
	{
		/// <summary>
		/// Index in this array is the board number used in peripheral ids; entries are null for
		/// blank names in the parsed string.
		/// </summary>
		protected IBoardInfos[] _boards ;
		// masks define the peripherals that are accessible, because a filter can only fetch few of them.
		protected int[] _masks ;
		// correspond to uids of boards
		protected string[] _uids ;

		public DeviceBoards()
		{}

		public DeviceBoards(string boardNames)
		{
			setBoardsName(boardNames) ;
		}

		public DeviceBoards(IBoardInfos[] boards, int[] masks, string[] uids)
		{
			// The arrays are kept as given, not copied, so later changes by the caller show here.
			this._boards = boards ;
			this._masks = masks ;
			this._uids = uids ;
		}

		public IBoardInfos[] getBoards()
		{
			return _boards ;
		}

		public int[] getMasks()
		{
			return _masks ;
		}

		public string[] getUids()
		{
			return _uids ;
		}

		/**
		* Get name of boards, separated by ', '
		* @return string
		*/
		public string getBoardsName()
		{
			string res = string.Empty;
			if (_boards == null)
			{
				return string.Empty ;
			}
			for (int i = 0 ; i < _boards.Length ; i++) 
			{
				if (i > 0)
				{
					res = res + ", " ;
				}
				if (_boards[i] != null)
				{
					res = res + _boards[i].name() ;
					// Mask and uid are written only when their arrays match the board count, and a
					// uid only after a mask, giving the same tab form that setBoardsName parses,
					// e.g. "main\t255\tx1, ext".
					if (_masks != null && _masks.Length == _boards.Length)
					{
						res = res + "\t" + _masks[i] ;
						if (_uids != null && _uids.Length == _boards.Length)
						{
							res = res + "\t" + _uids[i] ;
						}
					}
				}
			}
			return res ;
		}

		/**
		 * Set boards in array from string
		 * @param string boardNames
		 **/
		public void setBoardsName(string boardNames)
		{
			// Cleared first so that a null or empty string leaves no boards, and getPeriphIds then
			// returns null.
			_boards = null ;
			_masks = null ;
			_uids = null ;
			if (string.IsNullOrEmpty(boardNames))
			{
				return ;
			}
			string[] n = boardNames.Split(',') ;
			
			_boards = new IBoardInfos[n.Length] ;
			_masks = new int[n.Length] ;
			_uids = new string[n.Length] ;
			
			for (int i = 0 ; i < n.Length ; i++)
			{
				string btrim = n[i].Trim() ;
				if (string.IsNullOrEmpty(btrim))
				{
					// A blank entry keeps its slot with a null board, mask 0 and null uid, so
					// later indexes keep their board numbers.
					_boards[i] = null ;
				} else {
					// The default mask sets bits 0 to 15, so the first 16 peripherals are
					// available unless a mask is given.
					_masks[i] = 0xffff ;
					// An entry may be "name\tmask\tuid"; "cpu\t5" gives mask 5, binary 101, so
					// only peripherals 0 and 2 pass isAvailable.
					string[] s = btrim.Split('\t') ;
					if (s.Length > 1)
					{
						
						int? m = StringUtilities.getIntValue(s[1]) ;
						if (m != null)
						{
							_masks[i] = (int) m ;
						}
						if (s.Length > 2)
						{
							_uids[i] = s[2] ;
						}
						// Only the part before the first tab is looked up as the board name.
						btrim = s[0] ;
					}
					_boards[i] = DeviceInformations.getBoardInfosReader().getBoardInfo(btrim) ;
				}
			}
		}

		/**
		 * Tells if a peripheral of a board is accessible according to the masks
		 */
		public bool isAvailable(int boardId, int periphId)
		{
			// With no masks, or a board index beyond them, every peripheral counts as available.
			if (_masks == null || _masks.Length <= boardId)
			{
				return true ;
			}
			// Tests bit periphId of the board's mask; with mask 5, peripheral 2 gives (5 >> 2) & 1
			// = 1, peripheral 1 gives 0.
			return ((_masks[boardId] >> periphId & 1) == 1) ;
		}

		/**
		 * Find peripheral ids that matches description 
		 */
		public int[] getPeriphIds(int dataId, bool? externals, bool? interrupt)
		{
			List<int> l = new List<int>() ;
			if (_boards == null)
			{
				// Null rather than an empty array when no boards are set; callers use ?? to cope.
				return null ;
			}
			for (int p = 0 ; p < _boards.Length ; p++)
			{
				if (_boards[p] != null && _boards[p].getPeripherals() != null)
				{
					for (int i = 0 ; i < _boards[p].getPeripherals().Length ; i++)
					{
						if (getPeriphTypes(_boards[p].getPeripherals()[i], null, dataId, null, externals, interrupt) && isAvailable(p, i))
						{
							// Id encodes board and index, e.g. board 2 peripheral 5 gives 205;
							// decoding by /100 and remainder holds only for indexes below 100.
							l.Add(p * 100 + i) ;
						}
					}
				}
			}
			return l.ToArray();
		}

		/**
		 * Gather list of inputs
		 * @param bool? externals
		 * @return array of string inputs name
		 */
		public string[] getInputs(bool? externals)
		{
			List<string> l = new List<string>() ;
			if (_boards != null)
			{
				for (int p = 0 ; p < _boards.Length ; p++)
				{
					if (_boards[p] != null)
					{
						// Null externals gathers both kinds; for each board internal inputs come
						// before external ones.
						if (!externals.HasValue || !externals.Value)
						{
							l.AddRange(getBoardInputs(p, false)) ;
						}
						if (!externals.HasValue || externals.Value)
						{
							l.AddRange(getBoardInputs(p, true)) ;
						}
					}
				}
			}
			return l.ToArray();
		}

		/**
		 * Gather list of inputs for a board.
		 * @param int board id
		 * @return array of string of names.
		 */
		protected string[] getBoardInputs(int board, bool externals)
		{
			// Expects _boards[board] and its peripheral array to be non-null; getInputs checks
			// only the board.
			IBoardPeriph[] p = _boards[board].getPeripherals() ;
			List<string> l = new List<string>() ;
			for (int i = 0 ; i < p.Length ; i++)
			{
				// Index i is the same bit checked in the board's mask, so masked peripherals give
				// no inputs.
				if (p[i] != null && p[i].getInOutInfos() != null && isAvailable(board, i))
				{
					l.AddRange(p[i].getInOutInfos().getInputs(externals)) ;	
				}
			}
			return l.ToArray();
		}

		/**
		 * Get information board corresponding to a peripheral id
		 * @param int periphId
		 * @return IBoardInfos or null
		 **/
		public IBoardInfos getBoard(int periphId)
		{
			if (_boards == null)
			{
				return null ;
			}
			// Integer division recovers the board, e.g. 205 / 100 = 2.
			int b = periphId / 100 ;
			if (b >= 0 && b < _boards.Length)
			{
				return _boards[b] ;
			}
			return null ;
		}

		/**
		 * Get pheripheral port information from id
		 * @param int periphId
		 * @return null if not found.
		 **/
		public IBoardPeriph getBoardPort(int periphId)
		{
			if (_boards == null)
			{
				return null ;
			}
			int b = periphId / 100 ;
			// Remainder after removing the board part, e.g. 205 - 200 = 5.
			int p = periphId - (b * 100) ;
			IBoardInfos bi = getBoard(periphId) ;
			if (bi == null)
			{
				return null ;
			}
			if (p >= 0 && p < bi.getPeripherals().Length)
			{
				return bi.getPeripherals()[p] ;
			}
			return null ;
		}

		/**
		 * Get interrupt for a periphid
		 * @param periphId
		 */
		public int getBoardInterrupt(int periphId)
		{
			// Board 0 is the one whose own interrupts and daughter-board interrupt tables are
			// consulted.
			if (_boards == null ||  _boards[0] == null)
			{
				return -1 ;
			}
			int b = periphId / 100 ;
			int p = periphId - (b * 100) ;
			int[] mireq = null ;
			if (b > 0)
			{
				if (_boards[0].getDaughterBoardsInfos() == null || _boards[0].getDaughterBoardsInfos().Length < b)
				{
					return -1 ;
				}
				// Board b uses daughter entry b - 1, since board 0 itself has no entry there.
				mireq = _boards[0].getDaughterBoardsInfos()[b - 1].getAvailableInterrupts() ;
			} else if (p >= 0 && p < _boards[0].getPeripherals().Length){
				IBoardPeriph inter = _boards[0].getPeripherals()[p] ;
				if (inter != null && inter.getInterrupt() >= 0)
				{
					// A peripheral on board 0 reports its own interrupt number directly.
					return  inter.getInterrupt() ;
				}
				return -1 ;
			}
			
			IBoardInfos bi = getBoard(periphId) ;
			if (bi == null || mireq == null)
			{
				return -1 ;
			}
			if (p >= 0 && p < bi.getPeripherals().Length)
			{
				IBoardPeriph inter = bi.getPeripherals()[p] ;
				// On other boards the peripheral's interrupt is an index into board 0's table,
				// e.g. id 103 with interrupt 1 and table {4, 7} returns 7.
				if (inter != null && inter.getInterrupt() >= 0 && inter.getInterrupt() < mireq.Length)
				{
					return  mireq[inter.getInterrupt()] ;
				}
			}
			return -1 ;
		}
		
		public IBoardPeriph[] getPeriphInfos(string name, bool? externals, bool? interrupt)
		{
			IBoardPeriph[] bps = null ;
			// Same search as getPeriphIds by name, with each id resolved back to its peripheral;
			// null when no boards are set.
			int[] bpIds = getPeriphIds(name, externals, interrupt) ;
			if (bpIds != null)
			{
				bps = new IBoardPeriph[bpIds.Length] ;
				for (int i = 0 ; i < bpIds.Length ; i++)
				{
					bps[i] = getBoardPort(bpIds[i]) ;
				}
			}
			return bps ;
		}
		
		public int[] getPeriphIds(string name, bool? externals, bool? interrupt)
		{
			List<int> l = new List<int>() ;
			if (_boards == null)
			{
				return null ;
			}
			for (int p = 0 ; p < _boards.Length ; p++)
			{
				if (_boards[p] != null && _boards[p].getPeripherals() != null)
				{
					for (int i = 0 ; i < _boards[p].getPeripherals().Length ; i++)
					{
						if (getPeriphTypes(_boards[p].getPeripherals()[i], null, null, name, externals, interrupt) && isAvailable(p, i))
						{
							l.Add(p * 100 + i) ;
						}
					}
				}
			}
			return l.ToArray();
		}
		/**
		 * Determine if peripheral has dataId or name
		 * @param IBoardPeriph periph
		 * @param PeriphTypes dataId
		 * @param String name
		 * @return boolean
		 */
		public bool getPeriphTypes(IBoardPeriph periph, List<string> periphTypes, int? dataId, string name, bool? externals, bool? interrupt)
		{
			if (periph == null || periph.getInOutInfos() == null)
			{
				return false ;
			}
			IInOutInfos io = periph.getInOutInfos() ;
			/* interrupt parameter not matches */
			if (interrupt != null && interrupt != periph.hasInterrupt())
			{
				return false ;
			}
			return getPeriphTypes(io, periphTypes, dataId, name, externals) ;
		}
		/**
		 * Determine if in/out infos has dataId or name
		 * @param IInOutInfos inoutInfo
		 * @param PeriphTypes dataId
		 * @param String name
		 * @return boolean
		 */
		public bool getPeriphTypes(IInOutInfos inoutInfo, List<string> periphTypes, int? dataId, string name, bool? externals)
		{
			if (!inoutInfo.IsLinkOnly()) 
			{
				/* a full InOut */
				if ( (name == null || name ==  inoutInfo.name()) 
					&& (dataId == null || (inoutInfo.getIsInput() && Array.IndexOf(inoutInfo.getDataIds(), (int) dataId) >= 0))
					&& (externals == null || externals == inoutInfo.getIsExtern())
				)
				{
					if (periphTypes != null)
					{
						periphTypes.Add(inoutInfo.name()) ;
					}
					return true ;
				}
			} else {
				bool localRes = false ;
				// A link-only node matches on its own name only in name searches, never by dataId.
				if (name != null && name == inoutInfo.name() && dataId == null) // inout only is based on name, not dataId
				{
					if (periphTypes != null)
					{
						periphTypes.Add(inoutInfo.name()) ;
					}
					localRes = true ;
				}
				
				foreach (IInOutInfos link in inoutInfo.getLinks())
				{
					// The non-short-circuit |= visits every link even after a match, so
					// periphTypes collects all matching names.
					localRes |= getPeriphTypes(link, periphTypes, dataId, name, externals) ;
				}
				return localRes ;
			}
			return false ;
		}
		
		/// <summary>
		/// Tokens from index begin are read in order; flags apply only to the tokens after them,
		/// e.g. {"ext", "3"} looks up external peripherals for data id 3.
		/// </summary>
		public int[] getPeriphIdsFromStringDesc(string[] periphDesc, int begin, out bool onenum)
		{
			if (periphDesc == null)
			{
				onenum = false ;
				return new int[0];
			}
			bool? external = null ;
			bool? interrupt = null ;
			// -1000 marks that no "[n]" selector was seen.
			int oneId = -1000 ;
			int intVal ;
			List<int> lid = new List<int>() ;
			string strVal = string.Empty ;
			for (int i = begin ; i < periphDesc.Length ; i++)
			{
				string p = periphDesc[i].Trim() ;
				if (p == "ext" || p == "external" || p == "e") 
				{
					external = true ;
				} else if (p == "int" || p == "internal" || p == "ne") {
					external = false ;
				} else if (p == "interrupt" || p == "i")
				{
					interrupt = true ;
				} else if (p == "nointerrupt" || p == "ni")
				{
					interrupt = false ;
				} else if (p.Length >= 3 && p[0] == '[' && p[p.Length - 1] == ']') {
					if (Int32.TryParse(p.Substring(1, p.Length - 2), out intVal))
					{
						oneId = intVal ;
					}
					
				} else {
					strVal = p ;
					
					if (Int32.TryParse(strVal, out intVal))
					{
						lid.AddRange(getPeriphIds(intVal, external, interrupt) ?? new int[0]) ;
					} else {
						int[] rid = getPeriphIds(strVal, external, interrupt) ;
						/* backward compatibility with replacement of '-' and '_' and revert */
						if ((rid == null || rid.Length == 0 ) && strVal.IndexOf('_') >= 0)
						{
							rid = getPeriphIds(strVal.Replace('_', '-'), external, interrupt) ;
						}
						if ((rid == null || rid.Length == 0 ) && strVal.IndexOf('-') >= 0)
						{
							rid = getPeriphIds(strVal.Replace('-', '_'), external, interrupt) ;
						}
						lid.AddRange(rid ?? new int[0]) ;
					}
				}
			}
			// With results {5, 105, 207}, "[1]" returns {105}, "[-1]" returns {207}, and "[3]"
			// returns an empty array with onenum still true.
			if (oneId > -1000)
			{
				onenum = true ;
				if (lid.Count > 0)
				{
					if (oneId < 0 && -oneId <= lid.Count)
					{
						return new int[]{lid[lid.Count + oneId]} ;
					} else if (oneId >= 0 && oneId < lid.Count) {
						return new int[] {lid[oneId]} ;
					}
				}
				return new int[0];
			}
			onenum = false ;
			return lid.ToArray();
		}
		
		public string getFirmwareSpecific()
		{
			// Returns the first board's value in board order; null without boards.
			if (_boards == null)
			{
				return null ;
			}
			foreach (IBoardInfos b in this._boards)
			{
				if (b != null && b.getFirmwareSpecific() != null) 
				{
					return b.getFirmwareSpecific();
				}
			}
			return null ;
		}
	}
}
