// cordova.js de escritorio: no hay plugins nativos; avisa a la app con deviceready al cargar la pagina.
window.cordova = { platformId: "windows" };
document.addEventListener("DOMContentLoaded", function () {
    var e = document.createEvent("Event");
    e.initEvent("deviceready", false, false);
    document.dispatchEvent(e);
});
