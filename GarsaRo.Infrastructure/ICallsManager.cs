/*
 * Contract for a calls manager that takes call and video changes as untyped objects and looks
 * calls up by ID, with registered clients receiving matching onCall and onVideo callbacks;
 * ownsCall lets a client say whether a call ID is its own.
 */
using System;
using System.Collections.Generic;

namespace GarsaRo.Infrastructure
{
	public interface ICallsClient
    {
		void onCallUpdate(Object cnt);
		void onCallAdded(Object cnt);
		void onCallRemoved(Object cnt);
		Boolean ownsCall(string callID);
		
		void onVideoAdded(Object newVid);
		void onVideoRemoved(Object oldVid);
    }

	public interface ICallsManager
	{
		void InitializeManager();
		void registerClient(ICallsClient client);
		void unregisterClient(ICallsClient client);

		void callAdd(Object newCall);
		void callUpdate(Object newCall);
		void callRemove(Object newCall);

		void videoAdd(Object newVid);
		void videoRemove(Object oldVid);
		
		List<string> getCallsIDs();
		Object getCallInfo(string callID);
	}
}
