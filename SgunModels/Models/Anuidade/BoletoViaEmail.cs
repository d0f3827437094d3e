/*
 * Declares BoletoViaEmail in the Anuidade namespace as an empty class.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models.Anuidade
{
    public class BoletoViaEmail
    {
    }
}
