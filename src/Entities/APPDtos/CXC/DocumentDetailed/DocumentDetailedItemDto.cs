/*
 * One item line of a detailed document: code, description, quantity, price and the stored Total.
 */
namespace Entities.APPDtos.CXC.DocumentDetailed
{
    public class DocumentDetailedItemDto
    {
        public string? CodItem { get; set; }
        public string? Descrip { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Precio { get; set; }
        public decimal Total { get; set; }
    }
}
