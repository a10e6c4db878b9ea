using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using CyviNor.Client.Services;
using CyviNor.Tests.Api;
using Xunit;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.Services
{
	[Collection("AccountService")]
	public class MonitoringServiceTests
	{
		public MonitoringServiceTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
		}

		[Fact]
		public async Task NetworkInfoService_ReadsThePublicAddressAndItsLocation()
		{
			var networkInfo = JoinedServices.Get<INetworkInfoService>();

			networkInfo.RefreshData();
			// CurrentAddress stays IPAddress.Any until the refresh has answered; this waits at
			// most 100 × 100 ms, about 10 s.
			for (var i = 0; i < 100 && networkInfo.CurrentAddress.Equals(IPAddress.Any); i++)
				await Task.Delay(100);

			Assert.Equal(IPAddress.Loopback, networkInfo.CurrentAddress);
			Assert.Equal("Berlin", networkInfo.CurrentLocation.City);
			Assert.Equal("Germany", networkInfo.CurrentLocation.Country);
		}

		[Fact]
		public void BandwidthMonitor_ReportsTrafficSinceTheFirstReading_AndDropsImplausibleJumps()
		{
			var vpn = (VpnService)JoinedServices.Get<IVpnService>();
			var monitor = JoinedServices.Get<IBandwidthMonitorService>();
			var reports = new List<BandwidthChangedEventArgs>();
			monitor.BandwidthChanged += (sender, e) => reports.Add(e);
			// The VPN client's statistics as the connected client reports them (totals since the tunnel came up), a second apart:
			// the UI thread runs what each posts before the next.
			var clientStatistics = typeof(VpnService).GetMethod("OnClientOnBandwidthChanged", BindingFlags.Instance | BindingFlags.NonPublic);
			void Statistics(ulong sent, ulong received)
			{
				clientStatistics.Invoke(vpn, new object[] { null, new BandwidthStatisticsEventArgs(sent, received) });
				JoinedServices.Ui.Pump();
			}

			// The first reading only sets the baseline and raises no report.
			Statistics(1000, 5000);
			Statistics(1500, 7000);
			Statistics(2500, 11000);
			// A further 200,000,000 bytes down within a second is an implausible jump, so this
			// reading raises no report.
			Statistics(2500, 11000 + 200000000UL);

			// Totals count from the first reading and differences from the previous one: 1500−1000
			// = 500 and 7000−5000 = 2000, then 2500−1000 = 1500 (difference 1000) and 11000−5000 =
			// 6000 (difference 4000).
			Assert.Equal(new[] { (500UL, 2000UL, 500UL, 2000UL), (1500UL, 6000UL, 1000UL, 4000UL) },
				reports.ConvertAll(x => (x.TotalBytesUp, x.TotalBytesDown, x.UploadDifference, x.DownloadDifference)));
		}
	}
}
