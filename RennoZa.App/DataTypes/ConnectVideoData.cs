/*
 * Public-field holder grouping a call's AppCallInfo with native pointers and a pointer list.
 */
using RennoZa.App.DataTypes;
using System;
using System.Collections.Generic;

namespace RennoZa.App.DataTypes
{
	public class ConnectVideoData
	{
		public AppCallInfo callInfo;
		public IntPtr vidPtr;
		public IntPtr prevPtr;
		public List<IntPtr> vidList;
		public ConnectVideoData() {}
	}

}
