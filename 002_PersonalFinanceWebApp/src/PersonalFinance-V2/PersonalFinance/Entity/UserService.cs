using System.Linq;
using PersonalFinance.Entity;

namespace PersonalFinance {
    public class UserService {
        private EntityContext _context;
        public UserService(EntityContext context) {
            _context = context;
        }

        /// <summary>
        /// Přida uživatele do DB
        /// </summary>
        /// <param name="u">User, koho chci přidat</param>
        /// <returns></returns>
        public User AddUser(User u) {
            _context.Users.Add(u);
            _context.SaveChanges();
            return u;
        }

        /// <summary>
        /// Smaze uživatele podle ID, jeho platby zůstanou bez majitele
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Vraci uživatele, ktereho smazala.</returns>
        public User DeleteUser(int id) {
            User u = _context.Users.FirstOrDefault(i => i.UserId == id);
            if (u != null) {
                User retVal = _context.Users.Remove(u);
                _context.SaveChanges();
                return retVal;
            } else {
                throw new System.IndexOutOfRangeException("User with ID " + id + " don't exist!");
            }
        }
    }
}
