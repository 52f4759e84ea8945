-- {0}: database name. Statements are separated by the setup's separator line.
CREATE DATABASE "{0}" ENCODING 'UTF8' TEMPLATE template0;
