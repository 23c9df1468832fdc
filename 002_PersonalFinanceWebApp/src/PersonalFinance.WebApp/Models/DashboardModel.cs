/*
 * Dashboard data shapes. DashboardViewModel offers the tag and account choices along with the
 * request. DashboardContentRequestModel carries the filter as raw strings.
 * DashboardContentViewModel returns the matching transactions, DataTable chart and table data, and
 * income and outcome totals.
 */
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace PersonalFinance.Models
{
    public class DashboardViewModel
    {
        public List<TagViewModel> Tags { get; set; }

        public IEnumerable<AccountViewModel> Accounts { get; set; }

        public DashboardContentRequestModel Content { get; set; }
    }

    /// <summary>
    /// Every filter value arrives as a string and must be parsed by whoever consumes it, including
    /// the tag list, the account list and both dates.
    /// </summary>
    public class DashboardContentRequestModel
    {
        public string Tags { get; set; }

        public string Accounts { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }
    }

    public class IncomesOutcomesStats
    {
        public DataTable GraphIncomesOutcomes { get; set; }

        public int Incomes { get; set; }

        public int Outcomes { get; set; }

        public int Balance { get; set; }
    }

    public class DashboardContentViewModel
    {
        public IEnumerable<TransactionViewModel> Incomes { get; set; }

        public IEnumerable<TransactionViewModel> Outcomes { get; set; }

        public DataTable GraphDataCategoryTags { get; set; }

        public DataTable GraphDataTags { get; set; }

        public DataTable GraphAccountsBalance { get; set; }

        public DataTable TableAccountsBalance { get; set; }

        public IncomesOutcomesStats IncomesOutcomesStats { get; set; }
    }
}
