/*
 * Contract between a balance manager and its clients: the get methods return nothing and take the
 * client to call back, so results must come back through a callback such as onBalanceUpdate,
 * onPlansUpdate or onPlanUpdate.
 */
using System.Collections.Generic;

namespace GarsaRo.Infrastructure
{
	public interface IBalanceClient
    {
		void onBalanceUpdate(CBalance newBalance);
		void onPlansUpdate(List<WAPlansOne> newPlans);
		void onPlanUpdate(WAPlanMany newPlan);
    }

	public interface IBalanceManager
    {
		void getBalance(IBalanceClient cli);
		void getPlans(IBalanceClient cli);
		void getPlan(IBalanceClient cli, int planId);
		void registerBalanceClient(IBalanceClient cli);
		void unregisterBalanceClient(IBalanceClient cli);
		void UpdateAccontBalance();
    }
}
