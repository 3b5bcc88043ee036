/*
 * Gets call rates for phone numbers through the web API and caches each answer by number.
 * getRatesNumber answers from the cache at once when it can; otherwise it sends a request and
 * stores the returned request id with the client in reqPairs. The reply callback resWebAPiNumber
 * looks up that id, removes it, caches the data and notifies the client. MEF shares one instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.Chat;

namespace GarsaRo.Modules.Utils
{

    [Export(typeof(IRatesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RatesManager : IRatesManager
    {

        [ImportingConstructor]
        public RatesManager()
        {

        }

        IWebApi mWebApi;
        [Import]
        public IWebApi WebApi
        {
            get { return mWebApi; }
            set
            {
                mWebApi = value;
            }
        }

        /// <summary>
        /// Pending requests by id; an entry is removed when its reply arrives, whatever the reply
        /// code.
        /// </summary>
        private Dictionary<int, IRatesClient> reqPairs = new Dictionary<int, IRatesClient>();
        private void resWebAPiNumber(WebApiResWrapper<CRnumber> res)
        {
            // Waits until getRatesNumber has stored the id of a reply that came back at once.
            lock (reqPairs)
            if (reqPairs.ContainsKey(res.ReqID))
            {
                IRatesClient cli = reqPairs[res.ReqID];
                reqPairs.Remove(res.ReqID);

                // A reply is passed on only with code 200, data and a "PhoneNo" entry in ReqAtt;
                // otherwise the client, already removed, is never called.
                if (res.ResCode == 200 && res.ResData != null && ((Dictionary<string, object>)res.ReqAtt).ContainsKey("PhoneNo"))
                {
                    string num = (string)((Dictionary<string, object>)res.ReqAtt)["PhoneNo"];
                    
                    if (!mNumbers.ContainsKey(num))
                    {
                        mNumbers.Add(num, res.ResData);
                    }
                    cli.onRatesNumber(num, res.ResData);
                }
            }
        }

        Dictionary<string, CRnumber> mNumbers = new Dictionary<string, CRnumber>();
        public void getRatesNumber(IRatesClient cli, string number)
        {
            // A cache hit calls the client synchronously, before this method returns.
            if (mNumbers.ContainsKey(number))
            {
                CRnumber numObj = mNumbers[number];
                cli.onRatesNumber(number, numObj);
                return;
            }

            lock (reqPairs)
            {
                this.reqPairs.Add(this.mWebApi.WebApiRatesNumber(resWebAPiNumber, number), cli);
            }
        }

        public void getRatesCountry(IRatesClient cli, string prefix)
        {

        }



    }





}
