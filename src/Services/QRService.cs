/*
 * Builds a payment string in the short payment descriptor format and turns it into a PNG QR code
 * with the QRCoder library. ProccessStandardPaymentString checks each field and appends it as a
 * "*KEY:value" segment in a fixed order, throwing on the first invalid value.
 * GenerateBasicQRPayment passes in the values of a QRParams object and encodes the image as
 * base64, optionally as a data URI.
 */
using QRCoder;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection.Metadata;
using System.Text;

namespace Elvavex.Shop.Services
{
    public class QRService
    {
        /// <summary>
        /// Cast by numeric value to the library's ECCLevel, so the member order L, M, Q, H must
        /// stay as it is.
        /// </summary>
        public enum ECCLevel { L, M, Q, H };

        private const string ShortPaymentDescriptor = "SPD*1.1";
        private const decimal maxAmountValue = 9999999.99m;

        public QRService()
        {
        }

        public string ProccessStandardPaymentString(string bankAccount, decimal amount, string currency, DateTime? dueDate, string variableSymbol = null, string message = null)
        {
            StringBuilder builder = new StringBuilder(ShortPaymentDescriptor);
            // A null due date gives "", and the DT segment is skipped. Otherwise the date part is
            // written as eight digits: year, month and day with no separators.
            string formatedDueDate = dueDate?.ToString("yyyyMMdd") ?? "";
            // check required fields
            if (String.IsNullOrEmpty(bankAccount))
                throw new Exception("Číslo bankovního účtu musí být vyplněno. Formát IBAN nebo BIC");

            if (bankAccount.Length > 46)
                throw new Exception("Řetězec nesmí obsahovat více jak 46 znaků");

            builder.Append($"*ACC:{bankAccount}");

            // Rounds to two places before the range checks, using the default midpoint-to-even
            // rounding, so 12.345 becomes 12.34 and 12.355 becomes 12.36.
            amount = decimal.Round(amount, 2);
            // amount check
            if (amount < 0)
                throw new Exception("Částka nesmí být menší 0.");

            if (amount > maxAmountValue)
                throw new Exception($"Částka nesmí být větší než {maxAmountValue}.");

            // append amount
            builder.Append($"*AM:{amount.ToString().Replace(',', '.')}");

            // Only the exact, case-sensitive "CZK" passes. The check comes after the amount is
            // appended, but a throw leaves no partial result.
            if (currency != "CZK")
                throw new Exception("Neplatná měna. Platba je možná pouze v CZK.");

            // append currency
            builder.Append($"*CC:{currency}");

            if (!String.IsNullOrEmpty(formatedDueDate))
                builder.Append($"*DT:{formatedDueDate}");

            if (!String.IsNullOrEmpty(variableSymbol))
            {
                if (variableSymbol.Length > 10)
                    throw new Exception("Délka řetězce nesmí překročit 10 znaků.");

                // Up to ten characters, digits only: no sign and no spaces.
                if (!long.TryParse(variableSymbol, System.Globalization.NumberStyles.None, null, out _))
                    throw new Exception("Variabilní symbol může obsahovat pouze číselné znaky");

                builder.Append($"*X-VS:{variableSymbol}");
            }

            if (!String.IsNullOrEmpty(message))
            {
                if (message.Length > 60)
                    throw new Exception("Počet povolených znaků je max. 60");

                if (message.Contains('*'))
                    throw new Exception("Řetězec nesmí obsahovat znak '*' (hvězdička)");

                builder.Append($"*MSG:{message}");
            }

            // Uppercases the whole string, including account and message, so "abc" in the message
            // comes out as "ABC".
            return builder.ToString().ToUpper();
        }

        public string GenerateBasicQRPayment(QRParams qrParams, bool addDataImg = true)
        {
            // Any validation exception from the string builder reaches the caller before a QR code
            // is made.
            string inputString = ProccessStandardPaymentString(qrParams.BankAccount, qrParams.Amount, qrParams.Currency, qrParams.DueDate, qrParams.VariableSymbol, qrParams.Message);
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(inputString, (QRCodeGenerator.ECCLevel)qrParams.EccLevel);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            // GetGraphic returns PNG bytes drawn with PixelPerModule pixels per QR module, so
            // larger values give a larger image.
            string qrCodeImage = Convert.ToBase64String(qrCode.GetGraphic(qrParams.PixelPerModule));
            // The prefix makes the string usable directly as an image source; without it, only the
            // bare base64 data is returned.
            if (addDataImg)
                qrCodeImage = "data:image/png;base64," + qrCodeImage;
            return qrCodeImage;
        }
    }


    public class QRParams
    {
        public QRParams()
        { }

        public QRParams(string bankAccount, decimal amount, string currency)
            : this()
        {
            this.BankAccount = bankAccount;
            this.Amount = amount;
            this.Currency = currency;

        }
        public QRParams(string bankAccount, decimal amount, string currency, DateTime dueDate)
            :this(bankAccount, amount, currency)
        {
            this.DueDate = dueDate;
        }

        /// <summary>
        /// These attributes only take effect when a validator runs on the object; the service makes
        /// its own checks either way.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Číslo bankovního účtu musí být vyplněno. Formát IBAN nebo BIC")]
        [MaxLength(46, ErrorMessage = "Řetězec nesmí obsahovat více jak 46 znaků.")]
        public string BankAccount { get; set; }

        [Required]
        public decimal Amount { get; set; }

        [Required]
        public string Currency { get; set; }

        /// <summary>
        /// Defaults to the moment of construction, so a DT segment is written unless DueDate is set
        /// to null; only the date part is used.
        /// </summary>
        public DateTime? DueDate { get; set; } = DateTime.Now;

        /// <summary>
        /// The empty defaults are skipped by the service, which appends X-VS and MSG only for
        /// non-empty values.
        /// </summary>
        [MaxLength(10)]
        public string VariableSymbol { get; set; } = "";

        [MaxLength(60)]
        public string Message { get; set; } = "";

        public int PixelPerModule { get; set; } = 5;

        public QRService.ECCLevel EccLevel { get; set; } = QRService.ECCLevel.M;
    }





}
