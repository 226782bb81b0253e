document.addEventListener("deviceready", function () {
    document.getElementById("estado").textContent = "EvveLia 1.0 lista";
});
