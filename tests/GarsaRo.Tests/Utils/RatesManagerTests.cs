/*
 * Checks RatesManager's per-number rate lookup against the local server from WebApiFixture. The
 * Rates collection runs serially because one test repoints the client's static server address. The
 * test Client records each onRatesNumber callback and releases a semaphore, so a test can wait for
 * an answer or confirm that none came. Server requests are counted by matching "rates.ashx" in the
 * server log, which tells an answer from the cache apart from a new request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.Utils;
using GarsaRo.Tests.WebApi;
using Xunit;

namespace GarsaRo.Tests.Utils
{
    // CountriesManager and OneCountry hold WPF bitmaps (BitmapSource) and cannot load under Mono: not tested here.

    /// <summary>Runs alone: a test points the client's static server address at a closed port.</summary>
    [CollectionDefinition("Rates", DisableParallelization = true)]
    public class RatesCollection : ICollectionFixture<WebApiFixture> { }

    [Collection("Rates")]
    public class RatesManagerTests
    {
        /// <summary>
        /// Numbers and Rates are filled under one lock so the two lists stay aligned by index. Got
        /// is released once per callback.
        /// </summary>
        class Client : IRatesClient
        {
            public readonly List<string> Numbers = new List<string>();
            public readonly List<CRnumber> Rates = new List<CRnumber>();
            public readonly SemaphoreSlim Got = new SemaphoreSlim(0);

            public void onRatesNumber(string number, CRnumber data)
            {
                lock (Numbers)
                {
                    Numbers.Add(number);
                    Rates.Add(data);
                }
                Got.Release();
            }

            /// <summary>
            /// Country rates are not requested by these tests.
            /// </summary>
            public void onRatesCountry(string prefix, CRcountry data) { }
        }

        readonly WebApiFixture mFx;
        readonly IRatesManager mRates;

        public RatesManagerTests(WebApiFixture fx)
        {
            mFx = fx;
            // As MEF builds the shared export: importing constructor, then the imported web API.
            mRates = new RatesManager { WebApi = fx.Api };
            // Rates are asked for the signed-in account.
            if (string.IsNullOrEmpty(fx.Api.WebApiUser))
            {
                fx.SignUp("rita" + Guid.NewGuid().ToString("N").Substring(0, 8));
            }
        }

        /// <summary>
        /// Counts every rates request logged since the fixture started, so tests compare before and
        /// after rather than absolute totals.
        /// </summary>
        int RateRequests()
        {
            return Regex.Matches(mFx.Log.ToString(), "rates.ashx").Count;
        }

        [Fact]
        public void RatesOfNumber_AskedOfServer_ArriveOnClient()
        {
            Client cli = new Client();

            mRates.getRatesNumber(cli, "4471234");

            Assert.True(cli.Got.Wait(20000), "no callback");
            Assert.Equal("4471234", cli.Numbers.Single());
            Assert.Equal("United Kingdom mobile", cli.Rates[0].cr.d);
            Assert.Equal(0.09, cli.Rates[0].cr.r);
            Assert.Equal(0.06, cli.Rates[0].sr.r);
        }

        [Fact]
        public void RatesOfNumber_AskedAgain_AnsweredAtOnceFromCache()
        {
            Client first = new Client(), second = new Client();
            mRates.getRatesNumber(first, "3864123");
            Assert.True(first.Got.Wait(20000), "no callback");
            int requests = RateRequests();

            mRates.getRatesNumber(second, "3864123");

            // A count of 1 right after the call, with no wait, shows the cached answer was
            // delivered synchronously. The unchanged request count shows no request was sent.
            Assert.Equal(1, second.Got.CurrentCount);
            Assert.Equal(0.12, second.Rates.Single().cr.r);
            Assert.Equal(requests, RateRequests());
        }

        [Fact]
        public void RatesOfNumber_FailedRequest_NoCallbackAndNothingCached()
        {
            Client failed = new Client(), later = new Client();
            // With the address pointing at a closed port, no callback arrives within 3 seconds.
            WebApiFixture.WithServerDown(() =>
            {
                mRates.getRatesNumber(failed, "4930123");
                Assert.False(failed.Got.Wait(3000));
            });
            // Once the address is restored, the same number costs exactly one new request, so the
            // failure cached nothing. The failed client never gets a late callback.
            int requests = RateRequests();
            mRates.getRatesNumber(later, "4930123");

            Assert.True(later.Got.Wait(20000), "no callback");
            Assert.Equal(0.03, later.Rates.Single().cr.r);
            Assert.Equal(requests + 1, RateRequests());
            Assert.Equal(0, failed.Got.CurrentCount);
        }
    }
}
