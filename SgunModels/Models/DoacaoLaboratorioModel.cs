using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class DoacaoLaboratorioModel
    {
    }
}
