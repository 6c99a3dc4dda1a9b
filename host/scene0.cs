// Scene 0: login.
using UnityEngine;
using UnityEngine.UI;

static partial class scenes
{
    static void login()
    {
        // ui.canvas returns the Canvas; the login component and every control below hang on its
        // GameObject.
        GameObject c = ui.canvas("Canvas").gameObject;
        var l = c.AddComponent<global::login>();
        ui.text(c, "version").gameObject.AddComponent<updateversion>();
        GameObject wait = waitpanel(c, "waitpanel");
        l.cloud = ui.add<pcloud>("pcloud", c);
        // The cloud and the login component share one wait panel object, so either can show or
        // hide it.
        l.cloud.waitpanel = wait;
        l.waitpanel = wait;
        ui.text(c, "idlabel", "Identifiant");
        l.id = ui.input(c, "id", l.onidchange);
        ui.text(c, "pwlabel", "Mot de passe");
        l.password = ui.input(c, "password", l.onpasswordchange);
        // Masked from the start; the showpassword button is wired to l.onvisiblepassword.
        l.password.inputType = InputField.InputType.Password;
        ui.button(c, "showpassword", "Afficher/masquer", l.onvisiblepassword);
        l.remembermetoggle = ui.toggle(c, "remembermetoggle", "Se souvenir de moi", null, false);
        l.loginbutton = ui.button(c, "loginbutton", "Connexion", l.onlogin, false);
        l.badcredential = ui.text(c, "badcredential", "Identifiant ou mot de passe incorrect").gameObject;
        // Both error texts start hidden.
        l.badcredential.SetActive(false);
        l.badconnection = ui.text(c, "badconnection", "Connexion au serveur impossible").gameObject;
        l.badconnection.SetActive(false);
        // Option order fixes the indices: 0 is the remote server, 1 the local one.
        l.servermodedd = ui.tmpdropdown(c, "servermodedd", l.onserverconnectionchange, "Serveur distant", "Serveur local");
    }
}
