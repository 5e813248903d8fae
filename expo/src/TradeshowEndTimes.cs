/*
 * Holds when a tradeshow ends and when its order window closes.
 */
using System;

namespace expo{
	public class TradeshowEndTimes
	{
		public TradeshowEndTimes()
		{
		}
		public DateTime TradeshowEnds{get;set;}
		public DateTime TradeShowOrderWindowEnds {get;set;}
	}
}
