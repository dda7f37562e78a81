using Repository.SAESTARepository;

namespace Services.SAESTAService
{
    public class SAESTAService : ISAESTAService
    {
        private readonly ISAESTARepository _saestaRepository;

        public SAESTAService(ISAESTARepository saestaRepository)
        {
            _saestaRepository = saestaRepository;
        }

        /// <summary>
        /// La estación de Saint de este equipo es la que tiene su nombre como código
        /// </summary>
        public string GetCurrentCodEsta()
        {
            return _saestaRepository.GetByCodEsta(Environment.MachineName)?.CodEsta ?? string.Empty;
        }
    }
}
