using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Back.Tests.Libs;
using DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd;
using Xunit;

namespace Back.Tests.Base.Integration
{
    /// <summary>
    /// The fines service client posts its token and filters as a form to the service and turns the reply into the
    /// common fine records; the service here is a listener on 127.0.0.1.
    /// </summary>
    public class VehicleFinesServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these hold the values in force before that
        /// test changed them.
        /// </summary>
        private readonly string apiUrl = OnlinegibddService.ApiUrl;
        private readonly string apiV2Url = OnlinegibddService.ApiV2Url;

        public void Dispose()
        {
            OnlinegibddService.ApiUrl = apiUrl;
            OnlinegibddService.ApiV2Url = apiV2Url;
        }

        [Fact]
        public async Task NewFinesArePostedForAndConvertedToCommonFines()
        {
            // The reply nests fines two levels deep, cars by id and then offenses by id, and
            // yields exactly one fine; its "payed" status must come out as IsPaid with the string
            // "paid".
            const string reply = "{\"today_date\":\"2026-12-13\",\"auto_list\":{\"7\":{\"auto_id\":7,\"auto_cdi\":\"7700123456\",\"auto_number\":\"a123bc77\"," +
                                 "\"offense_list\":{\"1\":{\"bill_id\":\"18810177000000000001\",\"gis_status\":\"payed\",\"pay_bill_amount\":500," +
                                 "\"pay_bill_date\":\"2026-12-01\",\"gis_discount\":0,\"gis_inn\":\"7707089648\",\"offense_article_number\":\"12.9.2\"}}}}}";
            using (var server = new LocalServer(r => LocalServer.Reply(200, reply, "application/json")))
            {
                OnlinegibddService.ApiV2Url = server.BaseUrl + "v2";
                var service = new OnlinegibddService { AuthToken = "tok" };

                // The time of day is not sent: the form's date_added_start carries only the date
                // part of this value.
                var fines = await service.GetNewFinesAsync(new DateTime(2026, 12, 1, 15, 30, 0), true, CancellationToken.None);

                var seen = server.Requests.Single();
                Assert.Equal("POST", seen.Method);
                Assert.Equal("/v2/partner_fines", seen.PathAndQuery);
                Assert.Equal("token=tok&status=all&date_added_start=2026-12-01", seen.Body);
                var fine = fines.Single();
                // The reply's lower-case plate comes back upper-cased.
                Assert.Equal("A123BC77", fine.GosNumber);
                Assert.Equal("7700123456", fine.Sts);
                Assert.Equal("18810177000000000001", fine.UniqueFineId);
                Assert.Equal(500L, fine.FineAmount);
                Assert.True(fine.IsPaid);
                Assert.Equal("paid", fine.PaidStatusString);
                Assert.Equal("7707089648", fine.WireInn);
                // The accrual date is the reply's pay_bill_date, with no time part.
                Assert.Equal(new DateTime(2026, 12, 1), fine.FineAccuringDate);
            }
        }

        [Fact]
        public void AddingACarPostsItAndAnErrorReplyThrows()
        {
            // The listener picks its reply from the posted form: a body with auto_cdi=0000 gets an
            // errors object, any other body gets a data object with a car id.
            using (var server = new LocalServer(r => r.Body.Contains("auto_cdi=0000")
                ? LocalServer.Reply(200, "{\"errors\":{\"request\":\"wrong auto_cdi\"}}", "application/json")
                : LocalServer.Reply(200, "{\"data\":{\"auto_id\":\"8\"}}", "application/json")))
            {
                OnlinegibddService.ApiUrl = server.BaseUrl + "api";
                var service = new OnlinegibddService { AuthToken = "tok" };

                service.AddNewCar("Kia", "7700123456", "A123BC77");
                Assert.Equal("/api/partner_auto/save", server.Requests[0].PathAndQuery);
                Assert.Equal("token=tok&auto_type=Kia&auto_number=A123BC&auto_region=77&auto_cdi=7700123456", server.Requests[0].Body);

                // An errors object inside a 200 reply still becomes an exception, and its message
                // carries the service's text.
                var error = Assert.Throws<Exception>(() => service.AddNewCar("Kia", "0000", "A123BC77"));
                Assert.Contains("wrong auto_cdi", error.Message);
            }
        }

        [Fact]
        public void AV3FineGetsItsPhotosByItsBillId()
        {
            const string reply = "{\"success\":true,\"data\":{\"0\":\"http://photo/1.jpg\"}}";
            using (var server = new LocalServer(r => LocalServer.Reply(200, reply, "application/json")))
            {
                // The trailing slash is trimmed because the paths the client adds begin with one,
                // as the expected /v3/partner_auto/ shows.
                var service = new OnlinegibddServiceV3 { AuthToken = "tok", BaseURL = server.BaseUrl.TrimEnd('/') };
                // The fine is built from an offense that has only a bill id, so the photo request
                // can be keyed by nothing else; it goes out as a JSON body, not a form.
                var fine = new DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto.OffenseInfo { BillId = "18810177000000000001" }
                    .ToShtrafovnetVehicleFineData("A123BC77", "7700123456");

                service.GetPhotosForFineData(fine);

                Assert.Equal("{\"bill_id\":\"18810177000000000001\"}", server.Requests.Single().Body);
                // The values of the reply's data object become the fine's Pictures.
                Assert.Equal("http://photo/1.jpg", fine.Pictures.Single().Url);
            }
        }

        [Fact]
        public async Task TheV3CarListIsFetchedWithAGet()
        {
            const string reply = "{\"success\":true,\"data\":[]}";
            using (var server = new LocalServer(r => LocalServer.Reply(200, reply, "application/json")))
            {
                var service = new OnlinegibddServiceV3 { AuthToken = "tok", BaseURL = server.BaseUrl.TrimEnd('/') };

                // An empty data array gives an empty list, not an error.
                var cars = await service.GetAllCarsAsync(CancellationToken.None);

                var seen = server.Requests.Single();
                Assert.Equal("GET", seen.Method);
                Assert.Equal("/v3/partner_auto/", seen.PathAndQuery);
                Assert.Empty(cars);
            }
        }
    }
}
