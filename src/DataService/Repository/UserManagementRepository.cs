/*
 * Checks a login by comparing a challenge-response HMAC with one computed from the stored
 * password, and enforces a three-attempt lockout inside a three-minute window before a JWT is
 * issued. Failures are tracked in two tables: tblApplicationUsers rows for names that have a
 * portal user, and tblinvalidLogins rows for names that don't. Rows older than three minutes are
 * pruned as the method runs. VerifyUserInformation first sums recent attempts from both tables and
 * branches on that sum to lock, count or prune. A known user then has the response checked again
 * before the session is flagged active and JwtService generates the token. Every failure ends in a
 * thrown Exception whose message is meant for the user, so a returned string is always a token.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using MelsaNix.Models;
using System.Security.Cryptography;
namespace MelsaNix.DataService.Repository
{
    public partial class UserManagementRepository : IUserManagementRepository
    {
        /// <summary>
        /// Compares the expected response with the caller's without stopping at the first differing
        /// byte. A null response is a plain mismatch rather than an exception, and FixedTimeEquals
        /// returns false when the two UTF-8 encodings differ in length.
        /// </summary>
        private static bool ChallengeResponseMatches(string expected, string? actual)
        {
            if (actual == null)
            {
                return false;
            }
            return CryptographicOperations.FixedTimeEquals(System.Text.Encoding.UTF8.GetBytes(expected), System.Text.Encoding.UTF8.GetBytes(actual));
        }

        /// <summary>
        /// The username is matched case-insensitively in every query by lowering both sides. The
        /// password parameter carries the client's response to the challenge, not the stored
        /// secret, because it is only ever compared with the HMAC computed from the stored password
        /// and the challenge.
        /// </summary>
        public async Task<string> VerifyUserInformation(string username, string password, string challenge)
        {
           
            string result = string.Empty;
            string remainingMinutes = string.Empty;
            List<tblApplicationUsers> applicationuser;

            // Loaded once and later used to choose between the known-user block and the
            // unknown-name block. When this is null, every failure for the name is recorded in
            // tblinvalidLogins.
            var portalusersDetails = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
            // The attempt sum below reads this snapshot. It is taken before any pruning and is
            // reloaded only in the final branches.
            var loginDetails = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).ToListAsync();
            int numberofAttempts = 0;

            applicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).ToListAsync();
           
            if (applicationuser.Any())
            {
                foreach (var item in applicationuser)
                {
                    // A row whose last attempt was 4.5 minutes ago gives a diff of 4.5 and is
                    // deleted, so its attempts stop counting. The save runs once after the loop
                    // rather than per row.
                    double diff = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                    if (diff > 3)
                    {
                        dBSelector.Remove<tblApplicationUsers>(Global.SelectedDatabase, item);
                    }
                    
                }
                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
            }
            // Reread after the save so that the sum only sees the rows that survived the pruning.
            applicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).ToListAsync();
            foreach (var item in applicationuser)
            {
                double diff = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                // Only inactive rows inside the window count. For example, an inactive row with 2
                // attempts made 1 minute ago plus an invalid-login row with 1 attempt made 2
                // minutes ago gives numberofAttempts = 3.
                if (diff < 3 && !item.is_active)
                {
                    numberofAttempts = numberofAttempts + item.number_of_attempts;
                }
            }
            foreach (var item in loginDetails)
            {
                double diff = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                if (diff < 3 )
                {
                    numberofAttempts = numberofAttempts + item.number_of_attempts;
                }
            }

            //user login
            if (numberofAttempts == 3)
            {
             
                // With three recent attempts, the newest invalid-login row (highest user_id)
                // decides the outcome. If it is still inside the window the account is reported
                // locked; otherwise stale rows are pruned. This branch never returns, so after
                // pruning control falls through to the checks further down.
                tblinvalidLogins? latestInvalidLogin = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).OrderByDescending(p => p.user_id).FirstOrDefaultAsync();

                if (latestInvalidLogin != null)
                {
                    double diff = DateTime.Now.Subtract(latestInvalidLogin.loginattempted_time).TotalMinutes;
                    if (diff < 3)
                    {
                        // The wait is rounded up to whole minutes from the time elapsed. An
                        // elapsed time of 0.4 minutes reports 3 minutes, 1.5 reports 2 minutes and
                        // 2.7 reports 1 minute.
                        if (diff < 1)
                        {
                            remainingMinutes = "3 minutes";
                        }
                        else if (diff < 2 && diff > 1)
                        {
                            remainingMinutes = "2 minutes";
                        }
                        else if (diff < 3 && diff > 2)
                        {
                            remainingMinutes = "1 minute";
                        }
                        throw new Exception("Your account has been locked. Please try after " + remainingMinutes);
                    }
                    else
                    {
                        //remove from database
                        if (loginDetails.Any())
                        {
                            foreach (var item in loginDetails)
                            {
                                // Only rows older than three minutes are deleted, and the save
                                // runs only when the snapshot held rows at all.
                                diff = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                                if (diff > 3 )
                                {
                                    dBSelector.Remove<tblinvalidLogins>(Global.SelectedDatabase, item);
                                }
                            }
                           await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                        }
                    }

                }

            }
            //user login
            else if (numberofAttempts == 2)
            {
                // The current attempt becomes the third in the window, so GetRemainingAttempts
                // receives 3 on the unknown-name path.
                numberofAttempts = numberofAttempts + 1;
                if (portalusersDetails == null)
                {
                    // For an unknown name, the first matching invalid-login row (with no ordering)
                    // is reused and its counter is bumped. A new row starting at 1 is written only
                    // when no row exists.
                    tblinvalidLogins? latestlogin = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();

                    if (latestlogin == null)
                    {
                        tblinvalidLogins loginattempt = new tblinvalidLogins();
                        loginattempt.user_id = 0;
                        loginattempt.username = username;
                        loginattempt.is_active = false;
                        loginattempt.number_of_attempts = 1;
                        loginattempt.loginattempted_time = DateTime.Now;
                        dBSelector.Add<tblinvalidLogins>(Global.SelectedDatabase, loginattempt);
                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);

                    }
                    else
                    {
                        latestlogin.loginattempted_time = DateTime.Now;
                        latestlogin.is_active = false;
                        latestlogin.number_of_attempts = latestlogin.number_of_attempts + 1;

                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    }

                    // The message switches to the lockout text when GetRemainingAttempts returns
                    // 0. Either way this branch throws, so unknown names with two recent attempts
                    // never reach the code below.
                    int remainingattempts = GetRemainingAttempts(numberofAttempts);
                    throw new Exception((remainingattempts == 0) ? "Your account has been locked. Please try after 3 minutes" : "Password is incorrect. Remaining Attempts " + remainingattempts);

                }
                else
                {
                    bool isVerified = false;
                    // The newest invalid-login row by user_id, used only to decide whether a
                    // failed response falls inside the lockout window.
                    tblinvalidLogins? latestInvalidLogin = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).OrderByDescending(p => p.user_id).FirstOrDefaultAsync();

                    // The stored password bytes are decoded as UTF-8 text and passed with the
                    // challenge to ComputeHmacSha256. The known-user block below repeats this same
                    // computation.
                    var stringpassword = System.Text.Encoding.UTF8.GetString(portalusersDetails.password);
                    var expectedResponse = utilitiesRepository.ComputeHmacSha256(stringpassword, challenge);

                    bool verified = ChallengeResponseMatches(expectedResponse, password);
                    if (verified)
                    {
                        isVerified = true;
                    }
                    // A wrong response while the newest invalid-login row is under three minutes
                    // old is treated as the third strike. Either a new tblApplicationUsers row
                    // starting at 1 is written, or an existing inactive row still under 3 is
                    // incremented, and then the lockout is thrown.
                    if (latestInvalidLogin != null && !verified)
                    {


                        double diff = DateTime.Now.Subtract(latestInvalidLogin.loginattempted_time).TotalMinutes;
                        if (diff < 3)
                        {

                            tblApplicationUsers? existingapplicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.is_active == false).FirstOrDefaultAsync();

                            if (existingapplicationuser == null)
                            {
                                tblApplicationUsers user = new tblApplicationUsers();
                                user.user_id = 0;
                                user.username = username;
                                user.is_active = false;
                                user.number_of_attempts = 1;
                                user.loginattempted_time = DateTime.Now;
                                dBSelector.Add<tblApplicationUsers>(Global.SelectedDatabase, user);
                                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);

                                throw new Exception("Your account has been locked. Please try after 3 minutes");



                            }
                            else
                            {

                                // An existing counter already at 3 or more falls through instead
                                // of throwing. The known-user block below then lets that row's
                                // elapsed time decide between lockout and reset.
                                if (existingapplicationuser.number_of_attempts < 3)
                                {
                                    existingapplicationuser.loginattempted_time = DateTime.Now;
                                    existingapplicationuser.is_active = false;
                                    existingapplicationuser.number_of_attempts = existingapplicationuser.number_of_attempts + 1;

                                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                                    throw new Exception("Your account has been locked. Please try after 3 minutes");
                                }

                            }

                        }

                    }

                    // A verified response deletes every invalid-login row for the name, clearing
                    // earlier strikes; a failed one deletes only rows older than three minutes.
                    // Control then continues into the known-user block, which checks the response
                    // a second time.
                    if (loginDetails.Any())
                    {
                        foreach (var item in loginDetails)
                        {
                            if (isVerified)
                            {
                                dBSelector.Remove<tblinvalidLogins>(Global.SelectedDatabase, item);
                            }
                            else
                            {
                                double diff = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                                if (diff > 3)
                                {
                                    dBSelector.Remove<tblinvalidLogins>(Global.SelectedDatabase, item);

                                }
                            }
                        }
                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    }
                }

            }
            // Known users are handled here whatever the earlier sum was, unless an earlier branch
            // threw. Failed responses are counted on the first inactive tblApplicationUsers row
            // for the name.
            if (portalusersDetails != null)
            {
                // This inactive row holds the user's failure counter. It is fetched before the
                // response is checked so that both outcomes can use it.
                tblApplicationUsers? existingapplicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.is_active == false).FirstOrDefaultAsync();

                var stringpassword = System.Text.Encoding.UTF8.GetString(portalusersDetails.password);
                var expectedResponse = utilitiesRepository.ComputeHmacSha256(stringpassword, challenge);

                bool verified = ChallengeResponseMatches(expectedResponse, password);
                if (!verified)
                {

                    // On a first failure the counter row is created at 1 and read back after
                    // saving. The message therefore reports GetRemainingAttempts for a count of 1.
                    if (existingapplicationuser == null)
                    {
                        tblApplicationUsers user = new tblApplicationUsers();
                        user.user_id = 0;
                        user.username = username;
                        user.is_active = false;
                        user.number_of_attempts = 1;
                        user.loginattempted_time = DateTime.Now;
                        dBSelector.Add<tblApplicationUsers>(Global.SelectedDatabase, user);
                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                        existingapplicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.is_active == false).FirstOrDefaultAsync();
                        int remainingattempts = GetRemainingAttempts(existingapplicationuser.number_of_attempts);
                        throw new Exception("Password is incorrect. Remaining Attempts " + remainingattempts);

                    }
                    else
                    {
                        // Below 3, the counter is incremented, saved and reread. When it reaches
                        // 3, GetRemainingAttempts can return 0, which turns the message into the
                        // lockout text.
                        if (existingapplicationuser.number_of_attempts < 3)
                        {
                            existingapplicationuser.loginattempted_time = DateTime.Now;
                            existingapplicationuser.is_active = false;
                            existingapplicationuser.number_of_attempts = existingapplicationuser.number_of_attempts + 1;

                            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                            existingapplicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.is_active == false).FirstOrDefaultAsync();
                            int remainingattempts = GetRemainingAttempts(existingapplicationuser.number_of_attempts);
                            throw new Exception( (remainingattempts==0)?  "Your account has been locked. Please try after 3 minutes": "Password is incorrect. Remaining Attempts " + remainingattempts);
                        }
                        else
                        {


                            // At 3 or more, the time of the last failure decides. Inside three
                            // minutes the user stays locked with the rounded-up wait. After that
                            // the counter restarts at 1 with a fresh timestamp, and the attempt is
                            // reported as a first failure.
                            double diff = DateTime.Now.Subtract(existingapplicationuser.loginattempted_time).TotalMinutes;
                            if (diff < 3)
                            {
                                if (diff < 1)
                                {
                                    remainingMinutes = "3 minutes";
                                }
                                else if (diff < 2 && diff > 1)
                                {
                                    remainingMinutes = "2 minutes";
                                }
                                else if (diff < 3 && diff > 2)
                                {
                                    remainingMinutes = "1 minute";
                                }
                                throw new Exception("Your account has been locked. Please try after " + remainingMinutes);

                            }
                            else
                            {
                                existingapplicationuser.loginattempted_time = DateTime.Now;
                                existingapplicationuser.is_active = false;
                                existingapplicationuser.number_of_attempts = 1;
                           
                                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                                existingapplicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.is_active == false).FirstOrDefaultAsync();
                                int remainingattempts = GetRemainingAttempts(existingapplicationuser.number_of_attempts);

                                throw new Exception("Password is incorrect. Remaining Attempts " + remainingattempts);

                            }
                        

                        }
                    }
                }
                else
                {

                   // Even with a correct response, login is refused while the newest inactive row
                   // shows exactly 3 attempts inside the window. A diff of 2.2 minutes, for
                   // example, reports a 1 minute wait.
                   tblApplicationUsers? latestapplicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.is_active==false).OrderByDescending(p => p.user_id).FirstOrDefaultAsync();
                    if (latestapplicationuser != null)
                    {
                        double diff = DateTime.Now.Subtract(latestapplicationuser.loginattempted_time).TotalMinutes;
                        if (diff < 3 && latestapplicationuser.number_of_attempts == 3)
                        {
                            if (diff < 1)
                            {
                                remainingMinutes = "3 minutes";
                            }
                            else if (diff < 2 && diff > 1)
                            {
                                remainingMinutes = "2 minutes";
                            }
                            else if (diff < 3 && diff > 2)
                            {
                                remainingMinutes = "1 minute";
                            }
                            throw new Exception("Your account has been locked. Please try after " + remainingMinutes);
                        }
                    }

                    //remove invalidlogins from database
                    loginDetails = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).ToListAsync();
                    // Both tables are reread so that rows written earlier in this call are seen.
                    // Stale rows of both kinds and the newest inactive counter are marked for
                    // removal here. No save runs before the session check, so if that check
                    // throws, this method never saves the removals.
                    applicationuser = await dBSelector.Query<tblApplicationUsers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).ToListAsync();

                    if (loginDetails.Any())
                    {
                        foreach (var item in loginDetails)
                        {
                            double elapsed = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                            if (elapsed > 3 )
                            {
                                dBSelector.Remove<tblinvalidLogins>(Global.SelectedDatabase, item);
                            }
                        }
                    }

                    if (latestapplicationuser != null)
                    {
                        dBSelector.Remove<tblApplicationUsers>(Global.SelectedDatabase, latestapplicationuser);
                    }
                    foreach (var item in applicationuser)
                    {
                        double elapsed = DateTime.Now.Subtract(item.loginattempted_time).TotalMinutes;
                        if (elapsed > 3)
                        {
                            dBSelector.Remove<tblApplicationUsers>(Global.SelectedDatabase, item);
                        }
                    }

                    // A portal user row already flagged session_active blocks a second login with
                    // its own message. This check runs after the password has already been
                    // verified.
                    tbleportalusers? latestactivesessions = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower() && a.session_active == true).OrderByDescending(a => a.user_id).FirstOrDefaultAsync();
                    if (latestactivesessions != null)
                    {
                        throw new Exception("Your session is still active.");
                    }

                    // SingleOrDefaultAsync throws if more than one portal user row matches the
                    // lowered name. The single row gets session_active and loggedin_on set, and
                    // this save also commits the removals staged above.
                    tbleportalusers? userdetails = await dBSelector.Query<tbleportalusers>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).SingleOrDefaultAsync();
                    userdetails.session_active = true;
                    userdetails.loggedin_on = DateTime.Now;

                    await dBSelector.SaveChangesAsync(Global.SelectedDatabase);

                    // The role name placed in the token comes from the role row whose role_id
                    // matches the portal user's role_id.
                    tblportalusersroles portalusersroles = await dBSelector.Query<tblportalusersroles>(Global.SelectedDatabase).Where(a => a.role_id == portalusersDetails.role_id).FirstOrDefaultAsync();
                    var jwtService = new JwtService(Configuration, dBSelector);

                    // The only assignment that gives result a value; every other path through the
                    // method throws before reaching the return. The decoded stored password is
                    // passed to the token generator along with the name and role.
                    result = await jwtService.GenerateToken(username, stringpassword, portalusersroles.role_name);
                }

            }
            else
            {
                // Names with no portal user land here unless an earlier branch threw. The windowed
                // sum is bumped to include this attempt. That sum, not the row's own counter,
                // drives the remaining-attempts figure.
                numberofAttempts = numberofAttempts + 1;
                loginDetails = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).ToListAsync();

                
                if (loginDetails.Any())
                {
                    //update invalidlogins for given username
                    tblinvalidLogins? user = await dBSelector.Query<tblinvalidLogins>(Global.SelectedDatabase).Where(a => a.username.ToLower() == username.ToLower()).FirstOrDefaultAsync();
                    if (user != null)
                    {
                        //update invalidlogin for given username
                        if (user.number_of_attempts < 3)
                        {
                            // A row still under 3 is updated in place with a new timestamp and an
                            // incremented counter. The message shows the lockout text when
                            // GetRemainingAttempts returns 0.
                            user.loginattempted_time = DateTime.Now;
                            user.is_active = false;
                            user.number_of_attempts = user.number_of_attempts + 1;

                            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                            int remainingattempts = GetRemainingAttempts(numberofAttempts);
                            throw new Exception((remainingattempts == 0) ? "Your account has been locked. Please try after 3 minutes" : "Password is incorrect. Remaining Attempts " + remainingattempts);
                        }
                        else
                        {
                            //delete entry in invalidLogin and insert new entry
                            double diff = DateTime.Now.Subtract(user.loginattempted_time).TotalMinutes;
                            // A full row older than three minutes is deleted before a fresh row
                            // starting at 1 is added. A full row still inside the window is kept,
                            // and the new row is added alongside it.
                            if (diff > 3)
                            {
                                dBSelector.Remove<tblinvalidLogins>(Global.SelectedDatabase, user);

                                await dBSelector.SaveChangesAsync(Global.SelectedDatabase);

                            }
                            tblinvalidLogins loginattempt = new tblinvalidLogins();
                            loginattempt.user_id = 0;
                            loginattempt.username = username;
                            loginattempt.is_active = false;
                            loginattempt.number_of_attempts = 1;
                            loginattempt.loginattempted_time = DateTime.Now;
                            dBSelector.Add<tblinvalidLogins>(Global.SelectedDatabase, loginattempt);
                            await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                            int remainingattempts = GetRemainingAttempts(numberofAttempts);
                            throw new Exception("Password is incorrect. Remaining Attempts " + remainingattempts);




                        }

                    }
                    else
                    {
                        // If the single-row lookup finds nothing even though the list had rows, a
                        // fresh row starting at 1 is written the same way.
                        tblinvalidLogins loginattempt = new tblinvalidLogins();
                        loginattempt.user_id = 0;
                        loginattempt.username = username;
                        loginattempt.is_active = false;
                        loginattempt.number_of_attempts = 1;
                        loginattempt.loginattempted_time = DateTime.Now;
                        dBSelector.Add<tblinvalidLogins>(Global.SelectedDatabase, loginattempt);
                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                        int remainingattempts = GetRemainingAttempts(numberofAttempts);
                        throw new Exception("Password is incorrect. Remaining Attempts " + remainingattempts);
                    }

                }
                else
                {
                    // When no invalid-login rows exist for the name, this first failure starts a
                    // new row with a counter of 1 and the current time.
                    tblinvalidLogins loginattempt = new tblinvalidLogins();
                        loginattempt.user_id = 0;
                        loginattempt.username = username;
                        loginattempt.is_active = false;
                        loginattempt.number_of_attempts = 1;
                        loginattempt.loginattempted_time = DateTime.Now;
                        dBSelector.Add<tblinvalidLogins>(Global.SelectedDatabase, loginattempt);
                        await dBSelector.SaveChangesAsync(Global.SelectedDatabase);
                    int remainingattempts = GetRemainingAttempts(numberofAttempts);
                    throw new Exception("Password is incorrect. Remaining Attempts " + remainingattempts);

                }
            }
            // Reached only after the token has been generated on the verified known-user path.
            return result;

        }

    }
}
