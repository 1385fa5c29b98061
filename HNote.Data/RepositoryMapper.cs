/*
 * Maps note type names to the repository that deletes that type's rows.
 */
using System.Collections.Generic;
using HNote.Data.Interfaces;

namespace HNote.Data
{
    public class RepositoryMapper : IRepositoryMapper
    {
        private Dictionary<string, IDeleteRepository> repositoryLookup = new Dictionary<string, IDeleteRepository>();

        public void RegisterRepository(string hNoteType, IDeleteRepository repository)
        {
            // Dictionary.Add throws on a duplicate name, so each type can be registered only once
            // per mapper.
            repositoryLookup.Add(hNoteType, repository);
        }

        public IDeleteRepository GetRepository(string hNoteType)
        {
            IDeleteRepository requestedRepository = null;

            // Leaves the result null when no repository is registered under that name; a null name
            // throws.
            repositoryLookup.TryGetValue(hNoteType, out requestedRepository);

            return requestedRepository;
        }
    }
}
