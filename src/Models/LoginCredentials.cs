/*
 * Holds the account name and password that ClickPLC.Login sends; Accounts lists five fixed names.
 */
using System;

namespace RemotePLC.Models
{
    public class LoginCredentials
    {
        public static String[] Accounts = { "Admin", "Manager", "Worker1", "Worker2", "Maintenance" };

        public String AccountName;
        public String Password;
    }



}
