/*
 * Stores two independent settings in private fields behind plain get/set properties, with no
 * checks or link between them.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("webConfigurable")]
    public class SOLNOTECWebConfigurable
    {
        private bool _hasUrl = true;
        private string _url = string.Empty;

        public SOLNOTECWebConfigurable()
        {
        }

        public bool hasUrl
        {
            get => _hasUrl;
            set => _hasUrl = value;
        }

        public string url
        {
            get => _url;
            // Null is accepted here, so the empty default is not guaranteed after a caller sets
            // it.
            set => _url = value;
        }
    }
}
