using System;
using System.Collections;

namespace D
{
	public class O : IDisposable
	{
		public int a = 4;

		public void X( ref Line trick )
		{
		}

		public void W( ref Line[] hands , ref PlayerView[] views )
		{
		}

		public void W( int seat , int suit )
		{
		}

		public ArrayList K( int viewer , int seat , int suit )
		{
			return new ArrayList();
		}

		public void P( int viewer , Line hand , int seat )
		{
		}

		public void V( int declarer , ref Line talon )
		{
		}

		public void N( int declarer , ref Line discards , ref PlayerView[] views , bool shown )
		{
		}

		public bool S( int seat , int suit , int count , ref int rank )
		{
			return false;
		}

		public bool S( int seat , int trump , int count , int led , ref int top , bool ruffs )
		{
			return false;
		}

		public bool P( int seat , int trump , int count , int led , ref int top )
		{
			return false;
		}

		public void Q( int seat , ref ArrayList suits )
		{
		}

		public void Dispose()
		{
		}
	}
}
