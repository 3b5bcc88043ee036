using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using GarsaRo.Infrastructure;
using GarsaRo.Infrastructure.Converters;
using RennoZa.Common.DataTypes;

namespace GarsaRo.Modules.User
{
    /// <summary>
    /// Manager for IBalance. Currently not too much to do in here.It's just
    /// for the interface between GUI and WebAPI.
    /// </summary>
    [Export(typeof(IBalanceManager)), PartCreationPolicy(CreationPolicy.Shared)]
    public class BalanceManager : IBalanceManager
    {
        CBalance mCurrentBalance;

        IWebApi mWebApi;
        IUsersManager mUsersMan;
        ICurrencyFormatter mCurrencyFormatter;
        private CompositionContainer mCompositionContainer;
        private WindowsModel mWindModel;

        List<IBalanceClient> clients = new List<IBalanceClient>();


        /// <summary>
        /// The container and window model come in through the constructor; WebApi and UsersMan are
        /// set later by property import, so they are usable only after composition.
        /// </summary>
        [ImportingConstructor]
        public BalanceManager(CompositionContainer container, WindowsModel windModel, ICurrencyFormatter currFormatter)
        {
            mCompositionContainer = container;
            mWindModel = windModel;
            mCurrencyFormatter = currFormatter;
        }

        [Import]
        public IWebApi WebApi
        {
            set { mWebApi = value; }
            get { return mWebApi; }
        }

        /// <summary>
        /// Interface to the user-manager to be able to retrive credentials.
        /// </summary>
        [Import]
        public IUsersManager UsersMan
        {
            set { mUsersMan = value; }
            get { return mUsersMan; }
        }

        /// <summary>
        /// Accessor for the currency-formatter.
        /// Not as a import, because this allow other parts of the system to
        /// instatiate formatchanging via local currency-formatter.
        /// </summary>
        public ICurrencyFormatter CurrencyFormatter
        {
            set { mCurrencyFormatter = value; }
            get { return mCurrencyFormatter; }
        }

        /// <summary>
        /// Current balance latest retrived from the WebApi
        /// </summary>
        public CBalance CurrentBalance
        {
            set { mCurrentBalance = value; }
            get { return mCurrentBalance; }
        }

        public WindowsModel WindModel
        {
            set { mWindModel = value; }
            get { return mWindModel; }
        }

        /// <summary>
        /// Method for reqeusting the latest balance from the WebAPI
        /// </summary>
        /// <param name="cli"></param>
        public void getBalance(IBalanceClient cli)
        {
	    // get user-credentials from user-manager
            UserDef def = UsersMan.getCurrentUser();
            // Without a current user no request is made and registered clients get no update.
            if (def == null)
                return;

	    // assign callback and do the async-request.
            mWebApi.WebApiBalance(new Action<WebApiResWrapper<CBalance>>(resWebApiBalance), def.UserName, def.UserName, def.Password);
        }
	
	/// <summary>
	/// Callback-method for WebAPI-balance-request.
	/// </summary>
	/// <param name="obj"></param>
        private void resWebApiBalance(WebApiResWrapper<CBalance> obj)
        {
	    // handle failed or empty balance-updates.
            if (obj == null || obj.ResData == null)
                return;

            // The formatter sees the balance before any client does, so clients get data already
            // handled by it.
            mCurrencyFormatter.ProcessBalanceResponse(obj.ResData);

            // The list is copied before the worker thread starts, so clients that register or
            // unregister during the broadcast do not change the loop.
            var localClients = clients.Select(c => c).ToList();

	    // iterate registered clients and broadcast the update.
            Thread t = new Thread(() => {
                        foreach (var c in localClients)
                        {
                            c.onBalanceUpdate(obj.ResData);
                        }
                    });
            t.Start();

        }

        /// <summary>
        /// The cli argument is not used; the result goes to every registered client.
        /// </summary>
        public void getPlans(IBalanceClient cli)
        {
            // get user-credentials from user-manager
            UserDef def = UsersMan.getCurrentUser();
            if (def == null)
                return;

            mWebApi.WebApiGetPlans(new Action<WebApiResWrapper<List<WAPlansOne>>>(resWebApiGetPlans), def.UserName, def.UserName, def.Password);
        }


        private void resWebApiGetPlans(WebApiResWrapper<List<WAPlansOne>> obj)
        {

            	    // handle empty plans-updates.
            if (obj.ResData != null)
            {

                List<WAPlansOne> plans = obj.ResData;
                    
                var localClients = clients.Select(c => c).ToList();

                // iterate registered clients and broadcast the update.
                Thread t = new Thread(() =>
                {
                    foreach (var c in localClients)
                    {
                        c.onPlansUpdate(plans);
                    }
                });
                t.Start();
            }
        }


        /// <summary>
        /// planId is passed through to the request; the answer goes to every registered client, not
        /// just cli.
        /// </summary>
        public void getPlan(IBalanceClient cli, int planId)
        {
            // get user-credentials from user-manager
            UserDef def = UsersMan.getCurrentUser();
            if (def == null)
                return;

            mWebApi.WebApiGetPlan(new Action<WebApiResWrapper<WAPlanMany>>(resWebApiGetPlan), def.UserName, def.UserName, def.Password, planId);
        }


        private void resWebApiGetPlan(WebApiResWrapper<WAPlanMany> obj)
        {

            // A null plan is skipped and no client is told.
            if (obj.ResData != null)
            {
                WAPlanMany plan = obj.ResData;

                var localClients = clients.Select(c => c).ToList();

                Thread t = new Thread(() =>
                        {
                            foreach (var c in localClients)
                            {
                                c.onPlanUpdate(plan);
                            }
                        });

                t.Start();

            }
        }


	/// <summary>
	/// Method for IBalance-clients to retriger for broadcasted balance-updates.
	/// </summary>
	/// <param name="cli"></param>
        public void registerBalanceClient(IBalanceClient cli)
        {
            // A client registered twice is kept once, so it gets each broadcast only once.
            if (!clients.Contains(cli))
            {
                clients.Add(cli);
            }

        }

        /// <summary>
        /// Unregister client
        /// </summary>
        /// <param name="cli"></param>
        public void unregisterBalanceClient(IBalanceClient cli)
        {
            // Removing a client that is not registered is a no-op.
            if (clients.Contains(cli))
            {
                clients.Remove(cli);
            }

        }

        /// <summary>
        /// Helper-method used by other modules to ensure balance-updates.
        /// e.g. used by the buy-sequence after after it's done.
        /// </summary>
        public void UpdateAccontBalance()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                // The one-second pause runs on this worker thread, so the caller returns at once
                // and the request goes out about 1000 ms later.
                Thread.Sleep(1000);
                // get user-credentials from user-manager
                UserDef def = UsersMan.getCurrentUser();
                // With no current user the request is skipped and no client hears anything.
                if (def == null)
                    return;

                // assign callback and do the async-request.
                mWebApi.WebApiBalance(new Action<WebApiResWrapper<CBalance>>(resWebApiBalance), def.UserName, def.UserName, def.Password);
            }));
            t.Name = "THREAD_UPDATE_ACCOUNT_BALANCE";
            t.Start();

        }
   
    }
}
