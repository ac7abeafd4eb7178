/*
 * An info page that supplies only its title, the translated log heading; all else comes from
 * InfoPage.
 */
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using ZombieApocalypse;

namespace ZombieApocalypse
{
    public class LogPage : InfoPage
    {
        static int INFOPAGE_Log = StringUtil.JenkinsHash("INFOPAGE_Log");

        public override void BuildDisplayName(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(INFOPAGE_Log));
        }
    }
}
