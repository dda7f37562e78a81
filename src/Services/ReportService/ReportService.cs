/*
 * Wraps IReportRepository so that no repository exception escapes. Reads return the value with
 * true and an empty message, or a fallback value with false and the exception message. Add, update
 * and delete all go through Execute, which maps completion or any exception to the same (bool,
 * string) pair.
 */
using Entities.APPEntities;
using Repository.ReportRepository;

namespace Services.ReportService
{
    public class ReportService : IReportService
    {
        private readonly IReportRepository _reportRepository;

        public ReportService(IReportRepository reportRepository)
        {
            _reportRepository = reportRepository;
        }

        public async Task<(ReportEntity?, bool, string)> GetReportByName(string name)
        {
            try
            {
                return (await _reportRepository.GetByName(name), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        public async Task<(ICollection<ReportEntity>, bool, string)> GetAllReports()
        {
            try
            {
                return (await _reportRepository.GetAll(), true, string.Empty);
            }
            catch (Exception ex)
            {
                // A failed listing returns an empty list rather than null, so code that ignores
                // the flag still receives a usable collection.
                return (new List<ReportEntity>(), false, ex.Message);
            }
        }

        public async Task<(bool, string)> AddReport(ReportEntity report)
        {
            return await Execute(() => _reportRepository.Add(report));
        }

        public async Task<(bool, string)> UpdateReport(ReportEntity report)
        {
            return await Execute(() => _reportRepository.Update(report));
        }

        public async Task<(bool, string)> DeleteReport(int id)
        {
            return await Execute(() => _reportRepository.Delete(id));
        }

        /// <summary>
        /// The repository call arrives as a lambda and is invoked inside the try. This captures
        /// exceptions thrown while starting the call as well as those raised by the awaited task.
        /// </summary>
        private static async Task<(bool, string)> Execute(Func<Task> operation)
        {
            try
            {
                await operation();
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }
}
