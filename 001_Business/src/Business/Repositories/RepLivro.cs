/*
 * Repository for books (Livro). Its IsInvalid returns true for every entity.
 */
using Business.Repositories;
using Data;
using Data.Entities;
using TNValidate;

namespace Business
{
    public class RepLivro : GenericRepository<Livro>
    {
        public RepLivro(SgunEntities context)
            : base(context)
        {

        }

        public override bool IsInvalid(Livro pEntity)
        {
            return true;
        }
    }
}
