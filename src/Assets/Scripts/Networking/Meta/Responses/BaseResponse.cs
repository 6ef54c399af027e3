/*
 * The root of the response types here, holding a status code and error text.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class BaseResponse {
        /// <summary>
        /// A ready-made response with Ok status and no error text, so its IsOk is true.
        /// </summary>
        public static readonly BaseResponse MockOkBaseResponse = new BaseResponse() {
            StatusCode = StatusCodeType.Ok
        };

        public StatusCodeType StatusCode { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Checks only StatusCode, so an Ok status with Error text still counts as ok.
        /// </summary>
        public bool IsOk => StatusCode == StatusCodeType.Ok;

        public override string ToString() {
            return string.Format("StatusCode: {0}, Error: {1}", StatusCode, Error);
        }
    }
}
