/*
 * Runs supplier accounts-payable queries and postings over ISAACXPRepository. Documents
 * (SAACXPEntity) hold Monto, a local balance Saldo, and a foreign balance SaldoMEx at rate Factor.
 * Applications (SAPAGCXPEntity) link an applying document, by NroPpal, to a target identified by
 * TipoCxP and NumeroD. Each posting runs inside ExecuteInTransaction and maps any exception to
 * false plus its message. New documents come from AddDocument, which saves at once;
 * ApplyToDocument then moves the target's balance and the provider's running Saldo.
 */
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.SAINTEntities;
using Repository.SAACXPRepository;

namespace Services.SAACXPService
{
    public class SAACXPService : ISAACXPService
    {
        #region Tipos de documento (TipoCxP)

        /// <summary>
        /// TipoCxP codes written to documents and applications; every query and posting below
        /// selects or creates document kinds through these constants.
        /// </summary>
        private const string Invoice = "10";
        private const string ISLRWithholding = "20";
        private const string DebitNote = "21";
        private const string CreditNote = "30";
        private const string Payment = "41";
        private const string Advance = "50";
        private const string IVAWithholding = "81";
        /// <summary>
        /// TipoIns of an instrument that pays out of the provider's existing advances and credit
        /// notes. AddPaymentInstruments passes it to TakeAdvances, and RegisterBankMovement leaves
        /// it out of the bank amount.
        /// </summary>
        private const int AdvanceInstrument = 6;

        #endregion

        private readonly ISAACXPRepository _saacxpRepository;

        public SAACXPService(ISAACXPRepository saacxpRepository)
        {
            _saacxpRepository = saacxpRepository;
        }

        #region Consultas

        /// <summary>
        /// Builds a flat statement. Each of the provider's documents in the date range gets one
        /// row, followed by detail rows (EsDetalle true) for the applications made to it. A detail
        /// row takes number, type and Factor from the applying document, and description, date and
        /// MontoBs from the application itself; it leaves SaldoBs unset.
        /// </summary>
        public async Task<(ICollection<AccountStateDto>?, bool, string)> GetAccountState(string codProv, DateTime from, DateTime to)
        {
            try
            {
                List<SAACXPEntity> documents = await _saacxpRepository.GetDocuments(codProv, null, from, to, false);
                // Applications are loaded once, with null type and number, and matched to
                // documents in memory below.
                List<SAPAGCXPEntity> applications = await _saacxpRepository.GetApplicationsTo(codProv, null, null);
                // Applying documents are fetched in one call for the distinct NroPpal values and
                // keyed by NroUnico, so each detail row finds its source without another query.
                Dictionary<int, SAACXPEntity> applyingDocuments = (await _saacxpRepository.GetByNroUnicos(applications.Select(e => e.NroPpal).Distinct().ToList())).ToDictionary(e => e.NroUnico);
                List<AccountStateDto> accountState = new List<AccountStateDto>();

                foreach (SAACXPEntity document in documents)
                {
                    accountState.Add(new AccountStateDto
                    {
                        NroUnico = document.NroUnico,
                        TipoDoc = document.TipoCxP,
                        Numero = document.NumeroD,
                        Documento = document.Document,
                        FechaE = document.FechaE,
                        Factor = document.Factor,
                        MontoBs = document.Monto,
                        SaldoBs = document.Saldo
                    });

                    // An application belongs to a document when both TipoCxP and NumeroD match.
                    // Applications whose applying document was not returned are skipped, which
                    // avoids a failed dictionary lookup. Example: a payment applied for 500 to
                    // invoice 123 adds, under that invoice, a row with the payment's number and
                    // MontoBs 500.
                    foreach (SAPAGCXPEntity application in applications.Where(e => e.TipoCxP == document.TipoCxP && e.NumeroD == document.NumeroD && applyingDocuments.ContainsKey(e.NroPpal)))
                    {
                        SAACXPEntity applying = applyingDocuments[application.NroPpal];
                        accountState.Add(new AccountStateDto
                        {
                            NroUnico = applying.NroUnico,
                            TipoDoc = applying.TipoCxP,
                            Numero = applying.NumeroD,
                            Documento = application.Descrip,
                            FechaE = application.FechaE,
                            Factor = applying.Factor,
                            MontoBs = application.Monto,
                            EsDetalle = true
                        });
                    }
                }

                return (accountState, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        /// <summary>
        /// Invoices and debit notes with no date bounds.
        /// </summary>
        public async Task<(ICollection<PendingDocumentsDto>?, bool, string)> GetDocumentsPendingToPay(string codProv)
        {
            return await GetPendingDocuments(codProv, [Invoice, DebitNote], null, null);
        }

        /// <summary>
        /// Advances and credit notes within the given dates.
        /// </summary>
        public async Task<(ICollection<PendingDocumentsDto>?, bool, string)> GetAdvancesPendingToTake(string codProv, DateTime from, DateTime to)
        {
            return await GetPendingDocuments(codProv, [Advance, CreditNote], from, to);
        }

        public async Task<(ICollection<WithholdingDto>?, bool, string)> GetIVAWithholdingsByCodProv(string codProv)
        {
            return await GetWithholdings(codProv, IVAWithholding);
        }

        public async Task<(ICollection<WithholdingDto>?, bool, string)> GetISLRWithholdingsByCodProv(string codProv)
        {
            return await GetWithholdings(codProv, ISLRWithholding);
        }

        /// <summary>
        /// Lists invoices and debit notes from GetDocuments with the flag true. Each number is
        /// prefixed "FAC " for invoices and "N/D " otherwise. BaseImpoServicios adds exempt and
        /// taxable amounts, e.g. 100 + 200 gives 300. On failure an empty list is returned, not
        /// null.
        /// </summary>
        public async Task<(ICollection<InvoicesToPayDto>, bool, string)> GetInvoicesToPayByCodProv(string codProv)
        {
            try
            {
                List<SAACXPEntity> documents = await _saacxpRepository.GetDocuments(codProv, [Invoice, DebitNote], null, null, true);

                return (documents.Select(e => new InvoicesToPayDto
                {
                    NroUnico = e.NroUnico,
                    TipoDoc = e.TipoCxP,
                    NumeroD = (e.TipoCxP == Invoice ? "FAC " : "N/D ") + e.NumeroD,
                    FechaE = e.FechaE,
                    FechaV = e.FechaV,
                    Factor = e.Factor,
                    Monto = e.Monto,
                    Saldo = e.Saldo,
                    TExento = e.TExento,
                    BaseImpo = e.BaseImpo,
                    MtoTax = e.MtoTax,
                    RetenIVA = e.RetenIVA,
                    BaseImpoServicios = e.TExento + e.BaseImpo
                }).ToList(), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (new List<InvoicesToPayDto>(), false, ex.Message);
            }
        }

        /// <summary>
        /// Saldo en Bs. y en divisas de los anticipos y notas de crédito sin usar del proveedor
        /// </summary>
        public async Task<(decimal amount, decimal referentialAmount, bool, string)> GetAdvancesByCodProv(string codProv)
        {
            // Local and foreign balances are summed separately. No open documents gives (0, 0,
            // true), while a failure gives (0, 0, false, message); only the flag tells these
            // apart.
            try
            {
                List<SAACXPEntity> advances = await _saacxpRepository.GetDocuments(codProv, [Advance, CreditNote], null, null, true);
                return (advances.Sum(e => e.Saldo), advances.Sum(e => e.SaldoMEx), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (0, 0, false, ex.Message);
            }
        }

        /// <summary>
        /// Assembles the detail view of one document. GetDocument throws if NroUnico is unknown,
        /// ending in the catch. Payment instruments are requested for the distinct NroPpal of the
        /// applications made to this document.
        /// </summary>
        public async Task<(DocumentDetailedDto, bool, string)> GetInvoicesDetail(int nroUnico)
        {
            try
            {
                SAACXPEntity document = await GetDocument(nroUnico);
                SAPROVEntity provider = await _saacxpRepository.GetProvider(document.CodProv);
                List<SAPAGCXPEntity> applications = await _saacxpRepository.GetApplicationsTo(document.CodProv, document.TipoCxP, document.NumeroD);
                List<SAIPACXPEntity> instruments = await _saacxpRepository.GetPaymentInstruments(applications.Select(e => e.NroPpal).Distinct().ToList());

                return (new DocumentDetailedDto
                {
                    NroUnico = document.NroUnico,
                    TipoDoc = document.TipoCxP,
                    NumeroD = document.NumeroD ?? string.Empty,
                    NroCtrol = document.NroCtrol ?? string.Empty,
                    Detalle = document.Document ?? string.Empty,
                    ID3 = document.ID3 ?? provider.ID3 ?? string.Empty,
                    DescripProveedor = document.Descrip ?? provider.Descrip ?? string.Empty,
                    RepresentateProveedor = provider.Represent ?? string.Empty,
                    CodOper = document.CodOper ?? string.Empty,
                    Posteo = document.FechaI,
                    Emision = document.FechaE,
                    Vence = document.FechaV,
                    Factor = document.Factor,
                    Subtotal = document.TExento + document.BaseImpo,
                    TExento = document.TExento,
                    TGravable = document.BaseImpo,
                    MtoTax = document.MtoTax,
                    Nota1 = document.Notas1 ?? string.Empty,
                    Nota2 = document.Notas2 ?? string.Empty,
                    Nota3 = document.Notas3 ?? string.Empty,
                    Nota4 = document.Notas4 ?? string.Empty,
                    Nota5 = document.Notas5 ?? string.Empty,
                    Nota6 = document.Notas6 ?? string.Empty,
                    Nota7 = document.Notas7 ?? string.Empty,
                    Nota8 = document.Notas8 ?? string.Empty,
                    Nota9 = document.Notas9 ?? string.Empty,
                    Nota10 = document.Notas10 ?? string.Empty,
                    PaymentInstruments = instruments.Select(e => new DocumentDetailedPaymentInstrumentDto
                    {
                        CodTarj = e.CodTarj,
                        Descrip = e.Descrip,
                        Refere = e.Refere,
                        FechaE = e.FechaE,
                        Monto = e.Monto,
                        MontoMEx = e.MontoMEx
                    }).ToList()
                }, true, string.Empty);
            }
            catch (Exception ex)
            {
                // On failure the DTO slot holds null despite its non-nullable type, so callers
                // must check the flag before using it.
                return (null!, false, ex.Message);
            }
        }

        /// <summary>
        /// True when the repository reports no IVA withholding with this number. There is no try
        /// here, so a repository exception reaches the caller.
        /// </summary>
        public bool VerifyAvailabilityOfTheIVAWithholdingNumber(string number)
        {
            return !_saacxpRepository.ExistsWithholdingNumber(IVAWithholding, number);
        }

        /// <summary>
        /// Same check for ISLR withholdings, also without catching exceptions.
        /// </summary>
        public bool VerifyAvailabilityOfTheISLRWithholdingNumber(string number)
        {
            return !_saacxpRepository.ExistsWithholdingNumber(ISLRWithholding, number);
        }

        #endregion

        #region Registros

        /// <summary>
        /// Overwrites an invoice and its provider from the edited DTO inside one
        /// ExecuteInTransaction callback. A missing invoice throws from GetDocument and is returned
        /// as a failure message.
        /// </summary>
        public async Task<(bool, string)> UpdateInvoice(DocumentDetailedDto document)
        {
            try
            {
                await _saacxpRepository.ExecuteInTransaction(async () =>
                {
                    SAACXPEntity invoice = await GetDocument(document.NroUnico);
                    SAPROVEntity provider = await _saacxpRepository.GetProvider(invoice.CodProv);

                    // Applications are found with the invoice's current number and then re-pointed
                    // to the new NumeroD. They reference the invoice by TipoCxP and NumeroD rather
                    // than NroUnico, so renaming only the invoice would orphan them.
                    foreach (SAPAGCXPEntity application in await _saacxpRepository.GetApplicationsTo(invoice.CodProv, invoice.TipoCxP, invoice.NumeroD))
                    {
                        application.NumeroD = document.NumeroD;
                    }

                    // The change in total is added equally to the provider Saldo, the invoice
                    // Saldo and the invoice Monto. Example: exempt 100 + taxable 200 + tax 32 =
                    // 332 against a stored Monto of 300 gives 32, so Monto becomes 332 and both
                    // balances rise by 32. A lower total gives a negative difference that reduces
                    // all three.
                    decimal difference = document.TExento + document.TGravable + document.MtoTax - invoice.Monto;
                    provider.Saldo += difference;
                    provider.Represent = document.RepresentateProveedor;
                    invoice.Saldo += difference;
                    invoice.Monto += difference;
                    invoice.MontoNeto = document.TExento + document.TGravable;
                    invoice.TExento = document.TExento;
                    invoice.BaseImpo = document.TGravable;
                    invoice.MtoTax = document.MtoTax;
                    invoice.Factor = document.Factor;
                    // Foreign figures are recomputed at the new Factor after Monto and Saldo
                    // change. A Factor of 0 throws DivideByZeroException, which the catch turns
                    // into a failure result.
                    invoice.MontoMEx = invoice.Monto / document.Factor;
                    invoice.SaldoMEx = invoice.Saldo / document.Factor;
                    invoice.NumeroD = document.NumeroD;
                    invoice.NroCtrol = document.NroCtrol;
                    invoice.Document = document.Detalle;
                    invoice.Descrip = document.DescripProveedor;
                    invoice.ID3 = document.ID3;
                    invoice.CodOper = document.CodOper;
                    invoice.FechaI = document.Posteo;
                    invoice.FechaE = document.Emision;
                    invoice.FechaV = document.Vence;
                    invoice.Notas1 = document.Nota1;
                    invoice.Notas2 = document.Nota2;
                    invoice.Notas3 = document.Nota3;
                    invoice.Notas4 = document.Nota4;
                    invoice.Notas5 = document.Nota5;
                    invoice.Notas6 = document.Nota6;
                    invoice.Notas7 = document.Nota7;
                    invoice.Notas8 = document.Nota8;
                    invoice.Notas9 = document.Nota9;
                    invoice.Notas10 = document.Nota10;
                });

                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Registra una factura (TipoOpe "10") o una nota de crédito (TipoOpe "30")
        /// </summary>
        public async Task<(int, bool, string)> RegisterCreditNote(RegisterInvoiceDto document)
        {
            // A TipoOpe equal to the invoice code adds Total to the provider Saldo; any other
            // TipoOpe subtracts it. Example: Total 1160 as an invoice raises the balance by 1160,
            // and as a credit note lowers it by 1160. The new document starts with Saldo, SaldoOrg
            // and Monto all equal to Total.
            try
            {
                // Assigned inside the callback and read after it, so its NroUnico can be returned
                // once the callback completes.
                SAACXPEntity newDocument = null!;

                await _saacxpRepository.ExecuteInTransaction(async () =>
                {
                    SAPROVEntity provider = await _saacxpRepository.GetProvider(document.CodBene);
                    // The provider balance changes before the document is built, so SaldoAct
                    // records the balance after this document.
                    provider.Saldo += document.TipoOpe == Invoice ? document.Total : -document.Total;

                    newDocument = new SAACXPEntity
                    {
                        CodSucu = "00000",
                        CodProv = document.CodBene,
                        TipoCxP = document.TipoOpe,
                        NumeroD = document.NumeroD,
                        NroCtrol = document.NroCtrol,
                        CodEsta = document.CodEsta,
                        CodUsua = document.CodUsua,
                        CodOper = document.CodOper,
                        Document = document.Document,
                        Descrip = provider.Descrip,
                        ID3 = provider.ID3,
                        FechaI = DateTime.Now,
                        FechaT = DateTime.Now,
                        FechaE = document.InvoiceDate,
                        FechaV = document.ExpirationDate,
                        Factor = document.Factor,
                        TExento = document.TExento,
                        BaseImpo = document.BaseImpo,
                        MtoTax = document.MtoTax,
                        OrgTax = document.MtoTax,
                        MontoNeto = document.TExento + document.BaseImpo,
                        Monto = document.Total,
                        Saldo = document.Total,
                        SaldoOrg = document.Total,
                        MontoMEx = document.Total / document.Factor,
                        SaldoMEx = document.Total / document.Factor,
                        SaldoAct = provider.Saldo,
                        Notas1 = document.Nota1,
                        Notas2 = document.Nota2,
                        Notas3 = document.Nota3,
                        Notas4 = document.Nota4,
                        Notas5 = document.Nota5,
                        Notas6 = document.Nota6,
                        Notas7 = document.Nota7,
                        Notas8 = document.Nota8,
                        Notas9 = document.Nota9,
                        Notas10 = document.Nota10
                    };
                    // Unlike AddDocument, this only adds the entity and does not call SaveChanges
                    // itself.
                    _saacxpRepository.Add(newDocument);
                });

                return (newDocument.NroUnico, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (0, false, ex.Message);
            }
        }

        /// <summary>
        /// Nota de débito aplicada a los documentos elegidos y, si queda diferencial cambiario, su documento
        /// </summary>
        public async Task<(int, int?, bool, string)> RegisterDebitNote(CxCPayDto payData)
        {
            // The debit note's Monto is the sum of TotalAmountToPay and its Saldo is 0, while each
            // chosen document is applied only for its AmountToPay. If ExchangeDifference is
            // non-zero, a second document is posted and its NroUnico returned; otherwise that
            // value is null.
            try
            {
                int debitNote = 0;
                int? exchangeDifference = null;

                await _saacxpRepository.ExecuteInTransaction(async () =>
                {
                    SAPROVEntity provider = await _saacxpRepository.GetProvider(payData.CodBene);
                    // AddDocument saves the note before the loop, so ApplyToDocument can copy its
                    // NroUnico into each application's NroPpal.
                    SAACXPEntity note = await AddDocument(payData, provider, DebitNote, payData.PaymentDetailed.Sum(e => e.TotalAmountToPay), 0);

                    foreach (CxCPayDetailedDto detail in payData.PaymentDetailed)
                    {
                        ApplyToDocument(note, await GetDocument(detail.NroUnico), detail.AmountToPay, provider);
                    }

                    debitNote = note.NroUnico;
                    exchangeDifference = await AddExchangeDifference(payData, provider);
                });

                return (debitNote, exchangeDifference, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (0, null, false, ex.Message);
            }
        }

        /// <summary>
        /// Pago de documentos: pago con sus instrumentos, retenciones de IVA e ISLR, diferencial cambiario,
        /// anticipo por el excedente (si se pide) y movimiento bancario (si se indica la cuenta)
        /// </summary>
        public async Task<(int?, int?, int?, bool, string)> RegisterDocumentsPay(CxCPayDto payData, string? codCta)
        {
            // All parts are posted in one ExecuteInTransaction callback, in this order: payment,
            // IVA withholding, ISLR withholding, exchange difference, excess advance. Each part is
            // created only when its own amount calls for it.
            try
            {
                int? payment = null;
                int? exchangeDifference = null;
                int? excessAdvance = null;

                await _saacxpRepository.ExecuteInTransaction(async () =>
                {
                    SAPROVEntity provider = await _saacxpRepository.GetProvider(payData.CodBene);
                    // The sum of TotalAmountToPay serves as the payment document's Monto and as
                    // the base from which the excess is measured below.
                    decimal amountToPay = payData.PaymentDetailed.Sum(e => e.TotalAmountToPay);

                    // The payment document exists only when details have a positive total
                    // Subtotal. A pay made only of withholdings therefore records no instruments
                    // and no bank movement.
                    if (payData.PaymentDetailed.Sum(e => e.Subtotal) > 0)
                    {
                        SAACXPEntity paymentDocument = await AddDocument(payData, provider, Payment, amountToPay, 0);
                        paymentDocument.EsUnPago = 1;

                        foreach (CxCPayDetailedDto detail in payData.PaymentDetailed.Where(e => e.Subtotal > 0))
                        {
                            // Each detail is applied here for its Subtotal only; its withholdings
                            // are applied later by their own documents.
                            ApplyToDocument(paymentDocument, await GetDocument(detail.NroUnico), detail.Subtotal, provider);
                        }

                        // Instruments are added after the applications. An AdvanceInstrument
                        // instrument then consumes existing advances against this same payment
                        // document.
                        await AddPaymentInstruments(payData, paymentDocument, provider);
                        RegisterBankMovement(payData, codCta, paymentDocument);
                        payment = paymentDocument.NroUnico;
                    }

                    decimal ivaWithholdingAmount = payData.PaymentDetailed.Sum(e => e.IVAWithholdingAmount);
                    decimal islrWithholdingAmount = payData.PaymentDetailed.Sum(e => e.WithholdingAmount);

                    if (ivaWithholdingAmount > 0)
                    {
                        // A single IVA withholding document covers every detail with an IVA
                        // amount, using the number and date given in payData.
                        SAACXPEntity withholding = await AddWithholding(payData, provider, IVAWithholding, payData.IVAWithholdingNumber!, payData.IVAWithholdingDate, ivaWithholdingAmount);

                        foreach (CxCPayDetailedDto detail in payData.PaymentDetailed.Where(e => e.IVAWithholdingAmount > 0))
                        {
                            SAACXPEntity invoice = await GetDocument(detail.NroUnico);
                            // The application is marked as a withholding and carries tax base and
                            // exempt amount. The invoice's accumulated RetenIVA grows by the same
                            // amount, and ReverseWithholding later subtracts it.
                            SAPAGCXPEntity application = ApplyToDocument(withholding, invoice, detail.IVAWithholdingAmount, provider);
                            application.EsReten = 1;
                            application.RetenIVA = detail.IVAWithholdingAmount;
                            application.BaseImpo = detail.TaxBase;
                            application.TExento = detail.ExemptAmount;
                            invoice.RetenIVA += detail.IVAWithholdingAmount;
                        }

                        // The IVA correlative advances to the integer after the first six
                        // characters of the number. A number of six or fewer characters, or a
                        // non-numeric remainder, throws and ends in the catch with a failure
                        // result.
                        await _saacxpRepository.AdvanceCorrel("PrxRetenIVA", int.Parse(payData.IVAWithholdingNumber!.Substring(6)));
                    }

                    if (islrWithholdingAmount > 0)
                    {
                        SAACXPEntity withholding = await AddWithholding(payData, provider, ISLRWithholding, payData.ISLRWithholdingNumber!, payData.ISLRWithholdingDate, islrWithholdingAmount);

                        foreach (CxCPayDetailedDto detail in payData.PaymentDetailed.Where(e => e.WithholdingAmount > 0))
                        {
                            SAACXPEntity invoice = await GetDocument(detail.NroUnico);
                            // A null Withholdings list becomes a single line with empty CodRete
                            // and the detail's whole WithholdingAmount. An empty, non-null list
                            // produces no applications for that detail.
                            ICollection<OperationWithholdingsDto> lines = detail.Withholdings ?? [new OperationWithholdingsDto { CodRete = string.Empty, Retencion = detail.WithholdingAmount }];

                            foreach (OperationWithholdingsDto line in lines)
                            {
                                SAPAGCXPEntity application = ApplyToDocument(withholding, invoice, line.Retencion, provider);
                                application.EsReten = 1;
                                application.CodRete = line.CodRete;
                                application.BaseReten = line.BaseReten;
                                application.Sustraendo = line.Sustraendo;
                            }
                        }

                        // Unlike the IVA number, the whole ISLR number is parsed for its
                        // correlative.
                        await _saacxpRepository.AdvanceCorrel("PrxImpue", int.Parse(payData.ISLRWithholdingNumber!));
                    }

                    // Runs even when no payment document was created.
                    exchangeDifference = await AddExchangeDifference(payData, provider);

                    // The excess is the instrument total minus the amount due, rounded to cents
                    // only for the test. Example: 1000.00 in instruments against 950.00 due leaves
                    // 50.00, posted as an advance when GenerateAdvancesForExcessPayments is set.
                    // An excess of 0.004 rounds to 0 and is dropped; when it passes, the unrounded
                    // value goes to AddAdvance.
                    decimal excess = payData.PaymentInstruments.Sum(e => e.Amount) - amountToPay;

                    if (payData.GenerateAdvancesForExcessPayments && Math.Round(excess, 2) > 0)
                    {
                        excessAdvance = (await AddAdvance(payData, provider, excess)).NroUnico;
                    }
                });

                return (payment, exchangeDifference, excessAdvance, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, null, null, false, ex.Message);
            }
        }

        /// <summary>
        /// Anticipo al proveedor por el total de los instrumentos de pago
        /// </summary>
        public async Task<(int, bool, string)> RegisterAdvancePay(CxCPayDto payData, string? codCta)
        {
            // The advance amount is the total of all instruments, including AdvanceInstrument
            // ones. Instruments are recorded against the new advance, and RegisterBankMovement
            // decides whether a bank movement is made.
            try
            {
                int advance = 0;

                await _saacxpRepository.ExecuteInTransaction(async () =>
                {
                    SAPROVEntity provider = await _saacxpRepository.GetProvider(payData.CodBene);
                    SAACXPEntity advanceDocument = await AddAdvance(payData, provider, payData.PaymentInstruments.Sum(e => e.Amount));
                    await AddPaymentInstruments(payData, advanceDocument, provider);
                    RegisterBankMovement(payData, codCta, advanceDocument);
                    advance = advanceDocument.NroUnico;
                });

                return (advance, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (0, false, ex.Message);
            }
        }

        public async Task<(bool, string)> ReverseIVAWithholding(string number)
        {
            return await ReverseWithholding(IVAWithholding, number);
        }

        public async Task<(bool, string)> ReverseISLRWithholding(string number)
        {
            return await ReverseWithholding(ISLRWithholding, number);
        }

        #endregion

        #region Métodos auxiliares

        /// <summary>
        /// Shared by both pending-document queries. It asks GetDocuments for the given TipoCxP
        /// codes and optional dates with the flag true. Credit-note numbers get an "N/C " prefix so
        /// they stand apart from advances in the same list.
        /// </summary>
        private async Task<(ICollection<PendingDocumentsDto>?, bool, string)> GetPendingDocuments(string codProv, string[] tiposCxP, DateTime? from, DateTime? to)
        {
            try
            {
                List<SAACXPEntity> documents = await _saacxpRepository.GetDocuments(codProv, tiposCxP, from, to, true);

                return (documents.Select(e => new PendingDocumentsDto
                {
                    NroUnico = e.NroUnico,
                    TipoDoc = e.TipoCxP,
                    Numero = e.TipoCxP == CreditNote ? "N/C " + e.NumeroD : e.NumeroD,
                    Documento = e.Document,
                    FechaE = e.FechaE,
                    FechaV = e.FechaV,
                    Monto = e.Monto,
                    Saldo = e.Saldo,
                    SaldoMEx = e.SaldoMEx
                }).ToList(), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        /// <summary>
        /// Withholdings come newest first by FechaE, with ties broken by higher NroUnico. Unlike
        /// the pending queries, GetDocuments is called with the flag false.
        /// </summary>
        private async Task<(ICollection<WithholdingDto>?, bool, string)> GetWithholdings(string codProv, string tipoCxP)
        {
            try
            {
                List<SAACXPEntity> withholdings = await _saacxpRepository.GetDocuments(codProv, [tipoCxP], null, null, false);

                return (withholdings.OrderByDescending(e => e.FechaE).ThenByDescending(e => e.NroUnico).Select(e => new WithholdingDto
                {
                    NroUnico = e.NroUnico,
                    WithholdingNumber = e.NumeroD ?? string.Empty,
                    FechaE = e.FechaE,
                    Documento = e.Document,
                    Monto = e.Monto
                }).ToList(), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        /// <summary>
        /// Creates a pay-operation document from payData. FechaE and FechaV both take
        /// payData.FechaE, Factor is payData.ExchangeRate, MontoNeto equals Monto, and SaldoAct is
        /// the provider Saldo at this moment. Example: amount 3600 at rate 36 gives MontoMEx 100,
        /// and balance 0 gives SaldoMEx 0. A rate of 0 throws DivideByZeroException.
        /// </summary>
        private async Task<SAACXPEntity> AddDocument(CxCPayDto payData, SAPROVEntity provider, string tipoCxP, decimal amount, decimal balance)
        {
            SAACXPEntity document = new SAACXPEntity
            {
                CodSucu = "00000",
                CodProv = payData.CodBene,
                TipoCxP = tipoCxP,
                NumeroD = payData.NumeroD,
                NroCtrol = payData.NroCtrol,
                CodEsta = payData.CodEsta,
                CodUsua = payData.CodUsua,
                CodOper = payData.CodOper,
                Document = payData.Document,
                Descrip = provider.Descrip,
                ID3 = provider.ID3,
                FechaI = DateTime.Now,
                FechaT = DateTime.Now,
                FechaE = payData.FechaE,
                FechaV = payData.FechaE,
                Factor = payData.ExchangeRate,
                Monto = amount,
                MontoNeto = amount,
                MontoMEx = amount / payData.ExchangeRate,
                Saldo = balance,
                SaldoOrg = balance,
                SaldoMEx = balance / payData.ExchangeRate,
                SaldoAct = provider.Saldo,
                Notas1 = payData.Note1,
                Notas2 = payData.Note2,
                Notas3 = payData.Note3,
                Notas4 = payData.Note4,
                Notas5 = payData.Note5,
                Notas6 = payData.Note6,
                Notas7 = payData.Note7,
                Notas8 = payData.Note8,
                Notas9 = payData.Note9,
                Notas10 = payData.Note10
            };
            _saacxpRepository.Add(document);
            // Saved before returning; callers copy its NroUnico into the NroPpal of applications
            // and instruments.
            await _saacxpRepository.SaveChanges();
            return document;
        }

        private async Task<SAACXPEntity> AddWithholding(CxCPayDto payData, SAPROVEntity provider, string tipoCxP, string number, DateTime date, decimal amount)
        {
            // Number, dates and EsReten are assigned after AddDocument's save. Because FechaE is
            // replaced here, applications made later by Link carry the withholding date.
            SAACXPEntity withholding = await AddDocument(payData, provider, tipoCxP, amount, 0);
            withholding.NumeroD = number;
            withholding.FechaE = date;
            withholding.FechaV = date;
            withholding.EsReten = 1;
            return withholding;
        }

        private async Task<SAACXPEntity> AddAdvance(CxCPayDto payData, SAPROVEntity provider, decimal amount)
        {
            // The provider balance drops before AddDocument, so the advance's SaldoAct shows the
            // balance after the advance. The advance opens with Saldo equal to Monto, ready for
            // TakeAdvances to consume.
            provider.Saldo -= amount;
            SAACXPEntity advance = await AddDocument(payData, provider, Advance, amount, amount);

            // With no number in payData, the NroUnico padded to eight digits becomes NumeroD, e.g.
            // 1234 becomes "00001234". This assignment comes after the save in AddDocument.
            if (string.IsNullOrEmpty(advance.NumeroD))
            {
                advance.NumeroD = advance.NroUnico.ToString("D8");
            }

            return advance;
        }

        /// <summary>
        /// Aplica el documento a target (SAPAGCXP), bajando su saldo y el del proveedor
        /// </summary>
        private SAPAGCXPEntity ApplyToDocument(SAACXPEntity applying, SAACXPEntity target, decimal amount, SAPROVEntity provider)
        {
            // Records the link, lowers the target's balance by amount, then moves the provider
            // Saldo up for advance and credit-note targets and down for all others. Example:
            // paying 500 on an invoice drops both the invoice Saldo and the provider Saldo by 500.
            // Taking 3600 from an advance drops its Saldo by 3600 and raises the provider Saldo by
            // 3600, undoing what AddAdvance subtracted.
            SAPAGCXPEntity application = Link(applying, target, amount);

            ChangeBalance(target, -amount);
            provider.Saldo += target.TipoCxP == Advance || target.TipoCxP == CreditNote ? amount : -amount;
            return application;
        }

        private async Task<SAACXPEntity> GetDocument(int nroUnico)
        {
            // Throws InvalidOperationException naming the number when no document matches, so
            // callers never receive null. Inside a posting, a missing document ends in that
            // method's catch.
            return await _saacxpRepository.GetByNroUnico(nroUnico) ?? throw new InvalidOperationException($"No existe el documento {nroUnico}");
        }

        /// <summary>
        /// Cambia el saldo del documento y su saldo en divisas a su tasa
        /// </summary>
        private static void ChangeBalance(SAACXPEntity document, decimal amount)
        {
            // A positive amount raises the balance and a negative one lowers it. SaldoMEx is
            // recomputed from the new Saldo rather than adjusted, and a Factor of 0 gives 0
            // instead of dividing. Example: Saldo 1000 with amount -400 at Factor 40 leaves Saldo
            // 600 and SaldoMEx 15.
            document.Saldo += amount;
            document.SaldoMEx = document.Factor == 0 ? 0 : document.Saldo / document.Factor;
        }

        private SAPAGCXPEntity Link(SAACXPEntity applying, SAACXPEntity target, decimal amount)
        {
            // NroPpal, Descrip, FechaE and CodOper come from the applying document; TipoCxP,
            // NumeroD, MontoDocA, FechaO and MtoTax come from the target. This changes no
            // balances: AddExchangeDifference uses it alone, while ApplyToDocument adds the
            // balance moves.
            SAPAGCXPEntity application = new SAPAGCXPEntity
            {
                CodSucu = applying.CodSucu,
                CodProv = applying.CodProv,
                NroPpal = applying.NroUnico,
                TipoCxP = target.TipoCxP,
                NumeroD = target.NumeroD,
                MontoDocA = target.Monto,
                Monto = amount,
                Descrip = applying.Document,
                FechaE = applying.FechaE,
                FechaO = target.FechaE,
                CodOper = applying.CodOper,
                MtoTax = target.MtoTax
            };
            _saacxpRepository.Add(application);
            return application;
        }

        private async Task AddPaymentInstruments(CxCPayDto payData, SAACXPEntity document, SAPROVEntity provider)
        {
            // Adds one SAIPACXP row per instrument, tied to the document by NroPpal and copying
            // its number, date and operator, with TipoIns cast to short for TipoPag.
            // AdvanceInstrument instruments also consume advances for their ReferentialAmount.
            foreach (OperationPaymentInstrumentDto instrument in payData.PaymentInstruments)
            {
                _saacxpRepository.Add(new SAIPACXPEntity
                {
                    CodSucu = document.CodSucu,
                    NroPpal = document.NroUnico,
                    CodTarj = instrument.CodTarj,
                    CodOper = document.CodOper,
                    Descrip = instrument.Descrip,
                    NumeroD = document.NumeroD,
                    TipoPag = (short)instrument.TipoIns,
                    FechaE = document.FechaE,
                    Monto = instrument.Amount,
                    Factor = instrument.ExchangeRate,
                    Refere = instrument.Refere,
                    MontoMEx = instrument.ReferentialAmount
                });

                if (instrument.TipoIns == AdvanceInstrument)
                {
                    await TakeAdvances(document, instrument.ReferentialAmount, provider);
                }
            }
        }

        /// <summary>
        /// Consume los anticipos y notas de crédito del proveedor, del más antiguo al más reciente
        /// </summary>
        private async Task TakeAdvances(SAACXPEntity payment, decimal referentialAmount, SAPROVEntity provider)
        {
            // Pending changes are saved first. The loop then walks the provider's open advances
            // and credit notes in the order GetDocuments returns them, taking from each the
            // smaller of what remains and its SaldoMEx. A fully taken document is applied for its
            // whole Saldo so it ends at exactly zero; a partial take is converted at that
            // document's own Factor.
            await _saacxpRepository.SaveChanges();

            foreach (SAACXPEntity advance in await _saacxpRepository.GetDocuments(payment.CodProv, [Advance, CreditNote], null, null, true))
            {
                if (referentialAmount <= 0)
                {
                    break;
                }

                // Example: 150 to take against an advance of 100 at rate 36 (Saldo 3600) and one
                // of 80 at rate 40. The first is applied for 3600, leaving 50; the second for 50 ×
                // 40 = 2000; the next pass stops at zero.
                decimal taken = Math.Min(referentialAmount, advance.SaldoMEx);
                ApplyToDocument(payment, advance, taken == advance.SaldoMEx ? advance.Saldo : taken * advance.Factor, provider);
                referentialAmount -= taken;
            }
        }

        /// <summary>
        /// Documento por el diferencial cambiario: nota de crédito si es positivo, nota de débito si es negativo
        /// </summary>
        private async Task<int?> AddExchangeDifference(CxCPayDto payData, SAPROVEntity provider)
        {
            // When ExchangeDifference is 0, nothing is posted and null is returned. Otherwise one
            // document is posted for the absolute value and linked to each detail with a non-zero
            // ExchangeDifference, for that detail's absolute value. Links move no balances and the
            // document's own Saldo is 0.
            decimal difference = payData.ExchangeDifference;

            if (difference == 0)
            {
                return null;
            }

            // A positive difference posts a credit note and a negative one a debit note; e.g. -25
            // becomes a debit note of 25.
            SAACXPEntity document = await AddDocument(payData, provider, difference > 0 ? CreditNote : DebitNote, Math.Abs(difference), 0);

            foreach (CxCPayDetailedDto detail in payData.PaymentDetailed.Where(e => e.ExchangeDifference != 0))
            {
                Link(document, await GetDocument(detail.NroUnico), Math.Abs(detail.ExchangeDifference));
            }

            return document.NroUnico;
        }

        private void RegisterBankMovement(CxCPayDto payData, string? codCta, SAACXPEntity document)
        {
            // Only money instruments count, so AdvanceInstrument ones are excluded. With no
            // codCta, or a zero amount, nothing is recorded. CRefer joins the non-empty references
            // with spaces, e.g. "A1", null and "B2" give "A1 B2".
            decimal amount = payData.PaymentInstruments.Where(e => e.TipoIns != AdvanceInstrument).Sum(e => e.Amount);

            if (string.IsNullOrEmpty(codCta) || amount == 0)
            {
                return;
            }

            _saacxpRepository.RegisterBankMovement(new SBTRANEntity
            {
                CodBanc = codCta,
                Fecha = document.FechaE,
                CRefer = string.Join(" ", payData.PaymentInstruments.Select(e => e.Refere).Where(e => !string.IsNullOrEmpty(e))),
                CodEsta = document.CodEsta,
                CodUsua = document.CodUsua,
                CodOper = document.CodOper,
                CodBene = document.CodProv,
                Descripcion = document.Document,
                Documento = document.NumeroD,
                NroPpal = document.NroUnico,
                Monto = amount
            });
        }

        /// <summary>
        /// Elimina la retención y devuelve su monto a los documentos a los que se aplicó y al proveedor
        /// </summary>
        private async Task<(bool, string)> ReverseWithholding(string tipoCxP, string number)
        {
            try
            {
                await _saacxpRepository.ExecuteInTransaction(async () =>
                {
                    // A missing withholding throws, and the catch below returns its message.
                    SAACXPEntity withholding = await _saacxpRepository.GetWithholding(tipoCxP, number) ?? throw new InvalidOperationException($"No existe la retención nro. {number}");
                    SAPROVEntity provider = await _saacxpRepository.GetProvider(withholding.CodProv);

                    foreach (SAPAGCXPEntity application in await _saacxpRepository.GetApplicationsOf(withholding.NroUnico))
                    {
                        // Targets are matched on the keys Link stored. UpdateInvoice renumbers
                        // applications together with the invoice, which keeps this lookup matching
                        // after an edit.
                        SAACXPEntity? target = await _saacxpRepository.GetByNumeroD(application.CodProv, application.TipoCxP, application.NumeroD ?? string.Empty);

                        if (target != null)
                        {
                            // The applied amount goes back onto the target's balance, and for IVA
                            // withholdings also comes off its accumulated RetenIVA.
                            ChangeBalance(target, application.Monto);

                            if (tipoCxP == IVAWithholding)
                            {
                                target.RetenIVA -= application.Monto;
                            }
                        }

                        // The provider Saldo rises by the amount even when no target is found,
                        // reversing the decrease ApplyToDocument made. Each application is removed
                        // before the withholding itself.
                        provider.Saldo += application.Monto;
                        _saacxpRepository.Remove(application);
                    }

                    _saacxpRepository.Remove(withholding);
                });

                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        #endregion
    }
}
