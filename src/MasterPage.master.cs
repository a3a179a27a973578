/*
 * Runs login and a two-step password recovery for the shared master page. Login copies the typed
 * credentials onto the one AccomodationProperty instance and asks it for matching rows and an
 * account status. It then stores profile fields in Session and redirects by role. Recovery must
 * run in order: Button3 looks up the email, keeps the result table in Session["FData"] and shows
 * the security question. Button2 later reads that table back, checks the answer and mails the
 * account details from a template.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;
using System.IO;

public partial class MasterPage : System.Web.UI.MasterPage
{
  
    /// <summary>
    /// One helper serves every handler: its username, password and email properties carry the form
    /// input into its query methods, which receive the instance itself.
    /// </summary>
    private AccomodationProperty AP = new AccomodationProperty();
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        AP.username = TextBox1.Text;
        AP.password = TextBox2.Text;

        // Any returned row counts as a valid login, and status is checked only after that, so a
        // blocked account gets the blocked message rather than the wrong-credentials one.
        if (AP.UserLoginData(AP).Rows.Count > 0)
        {
            if (AP.CheckUserStatus(AP))
            {
                // Each session value comes from row 0 of a UserLoginData result. Below, only the
                // exact role string "seller" goes to the seller home, and any other role goes to
                // the buyer home.
                Session["UImage"] = AP.UserLoginData(AP).Rows[0]["profile_image"].ToString();
                Session["UserName"] = AP.UserLoginData(AP).Rows[0]["username"].ToString();
                Session["UserId"] = AP.UserLoginData(AP).Rows[0]["userid"].ToString();
                Session["URole"] = AP.UserLoginData(AP).Rows[0]["user_role"].ToString();
                if (Session["URole"].ToString() == "seller")
                {
                    Response.Redirect("~/Seller/Home.aspx");
                }
                else
                {
                    Response.Redirect("~/Buyer/Home.aspx");
                }
            }
            else
            {
                Response.Write("<script language='javascript'>alert('Your Account is Blocked....');</script>");
            }
        }
        else
        {
            Response.Write("<script language='javascript'>alert('Please Enter Correct Username And Password....');</script>");
        }
    }
    protected void Button3_Click(object sender, EventArgs e)
    {
        AP.email = TextBox3.Text;
        DataTable dt = AP.CheckEmail(AP);
        // The table is stored even when empty, because Button2 reads it on a later postback.
        Session["FData"] = dt;
        if (dt.Rows.Count > 0)
        {
            Panel1.Visible = false;
            TextBox4.Text = dt.Rows[0]["seq_que"].ToString();
            Panel2.Visible = true;
        }
        else
        {
            Label6.Visible = true;
            Label6.Text = "Please Enter Your Correct Email address";
        }
    }
    protected void Button2_Click(object sender, EventArgs e)
    {
        // Needs Button3 to have run first in this session. The answer must equal seq_ans exactly,
        // and a wrong answer changes nothing and shows no message.
        DataTable dt = (DataTable)Session["FData"];
        if (TextBox5.Text == dt.Rows[0]["seq_ans"].ToString())
        {
            StreamReader str = new StreamReader(Server.MapPath("Mail.htm"));
            string MailText = str.ReadToEnd();
            string FMailText = MailText;
            // Placeholders are filled by plain string replacement; the image placeholder gets a
            // server file path from MapPath.
            FMailText = FMailText.Replace("$$UName$$", dt.Rows[0]["username"].ToString());
            FMailText = FMailText.Replace("$$Password$$", dt.Rows[0]["password"].ToString());
            FMailText = FMailText.Replace("$$image$$", Server.MapPath("../images/logo.png").ToString());

            MailMessage msg = new MailMessage();
            msg.From = new MailAddress("accounts@mailer.example");
            msg.To.Add(TextBox3.Text);
            msg.Subject = "Your Account Details";
            msg.Body = FMailText.ToString();
            msg.IsBodyHtml = true;
            SmtpClient smt = new SmtpClient();
            smt.Credentials = new System.Net.NetworkCredential("accounts@mailer.example", System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]);
            smt.Send(msg);
            str.Dispose();
            // After sending, the form is cleared and Panel1 shown again so recovery can restart.
            TextBox3.Text = "";
            TextBox4.Text = "";
            TextBox5.Text = "";
            Label6.Visible = true;
            Label6.Text = "Username & Password Send to your EmailId";
            Panel1.Visible = true;
            Panel2.Visible = false;
        }
    }
}
