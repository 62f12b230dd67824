/*
 * Holds a reCAPTCHA verification result: a success flag and a list of error codes, which stays
 * null until assigned.
 */
using System;
using System.Collections.Generic;

namespace LanraVex.Modules.LanraVexGallery
{
    public class ReCaptchtaResponse
    {
        private bool _success;
        private List<string> _errorCodes;

        public Boolean Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public List<string> ErrorCodes
        {
            get { return _errorCodes; }
            set { _errorCodes = value; }
        }
    }
}
