/*
 * Serializable set of display texts for a payment gateway screen, with English defaults and the
 * language code "en". Each field holds one label, message or button caption.
 */
using System;

namespace MelveLor
{
    [Serializable]
    public class GateWayLanguages
    {
        /// <summary>
        /// code names the language the other fields are written in.
        /// </summary>
        public string code = "en";
        public string playtoken = "PlayToken";
        public string count_down = "Countdown";
        public string count_down_msg = "Countdown In Progress";
        public string user_name = "Username";
        public string game_name = "Game";
        public string product_name = "Product Item";
        public string playtoken_amount = "Playtoken Amount";
        public string payment_amount = "Payment Amount";
        public string playtoken_available = "Playtoken Available";
        public string amount_to_pay = "Amount to Pay";
        public string outstanding_amount = "Outstanding Amount";
        public string need_to_top_up = "Need to top-up";
        public string need_to_pay = "Need to pay";
        public string top_up_refresh_page = "If top-up is not reflected in account, please refresh page";
        public string ipay = "iPay";

        /// <summary>
        /// Error and success texts come in pairs, a short title (_1) and a longer body (_2), each
        /// with its own button caption.
        /// </summary>
        public string msg_error_1 = "Payment Failure";
        public string msg_error_2 = "Payment is not successful, please try again";
        public string msg_success_1 = "Payment Success";
        public string msg_success_2 = "Payment successful, please return and check on your purchase";
        public string btn_error = "OK";
        public string btn_success = "OK";

        /// <summary>
        /// Unlike the fields above, these defaults and item_not_found and server_busy are
        /// snake_case keys rather than readable sentences.
        /// </summary>
        public string login_required = "should_be_login_before_purchase";
        public string internet_disconnection = "internet_disconnection";

        /// <summary>
        /// pt_us is a fixed caption stating one playtoken equals one US dollar.
        /// </summary>
        public string pt_us = "1 PT=1 US$";
        public string pt = "playtoken";
        public string item_not_found = "item_not_found";
        public string server_busy = "server_busy";

        public GateWayLanguages()
        {

        }
    }
}
